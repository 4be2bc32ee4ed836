/*
 * Interface for line-based access to a module's text: set a Module with selected and visible
 * lines, then read lines or ranges and step between significant text positions.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{
    interface ILines
    {
        void Clear();
        string GetLine(int lineNumber);
        string[] GetLines(int topLine, int lines);
        TextPosition GetPositionOfSignificantText(TextPosition start, NavigationDirection direction);
        string GetText(TextRange textRange);
        void SetModule(Module module, int selectedLine, int visibleLines);
        void UpdateSelectedLine(int selectedLine);
        TextRange GetModuleTextRange();
    }
}
