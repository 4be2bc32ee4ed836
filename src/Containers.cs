/*
 * Provides static tables that give an integer image index for a data column name.
 * DataControlToImage holds seven entries, such as MODULE_NAME to 2 and DECLARATION to 9.
 * TreeNodeTypeToImage refers to that same dictionary object, so an entry added through either name
 * appears in both.
 */
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.TPU.Screens.Paint.Editor
{ 
    internal class Containers
    {
        //This Dictionary is used to map DataControlType to an image
        internal static Dictionary<string, int> DataControlToImage = new Dictionary<string, int>()
        {
            { DataColumnsName.MODULE_NAME  , 2},
            { DataColumnsName.NAME         , 3},
            { DataColumnsName.STORAGE      , 5},
            { DataColumnsName.TYPE         , 6},
            { DataColumnsName.VALUE        , 7},
            { DataColumnsName.SIZE         , 8},
            { DataColumnsName.DECLARATION  , 9},
        };

        //This Dictionary is used to map image to NavigationTreeTypes
        internal static Dictionary<string, int> TreeNodeTypeToImage = DataControlToImage;

        /// <summary>
        /// Created with no entries, so indexing it by any key throws KeyNotFoundException unless
        /// entries are added first.
        /// </summary>
        internal static Dictionary<string, int> ControllerControlToImage = new Dictionary<string, int>()
        {
        };

        internal static Dictionary<string, int> ControllerTreeNodeTypeToImage = new Dictionary<string, int>()
        {
        };
    }
}
