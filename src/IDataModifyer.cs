/*
 * Contract to modify a Variable from a given window and expose a data type name.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;


namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    public interface IDataModifyer
    {
        void Modify(TpuWindowBase tpuWindowDataBrowser, Variable variable);
        string DataTypeName { get; }
    }
}
