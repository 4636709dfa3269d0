/*
 * Holds the fixed tables of warning and overview entries. Each entry pairs a string identifier
 * with two counts that describe the values the item carries. The tables are public static arrays,
 * so any caller can read or replace their elements.
 */
namespace Pix
{
    /// <summary>
    /// Descriptions of warnings and overview text returned back to the user.  Read from strings.XML file (see GpuHandle)
    /// </summary>
    public class PixieItems
    {
        /// <summary>
        /// A plain value type whose three fields are public and set together by the constructor.
        /// </summary>
        public struct Item       
        {
            public Item(string itemID, int parameterCount, int integerCount)
            {
                Name = itemID;
                ParameterCount = parameterCount;
                IntegerCount = integerCount;
            }

            public string Name;
            public int ParameterCount;
            public int IntegerCount;
        };

        /// <summary>
        /// Has 17 entries. Most warnings come as an Event form and a Scene form, and where both
        /// exist the Scene form has at least as many parameters. Only the two Sq entries declare an
        /// integer.
        /// </summary>
        public static Item[] Warnings = new Item[] 
        {
            new Item("PixWarning_Event_FloatDepth", 0, 0),
            new Item("PixWarning_Scene_FloatDepth", 0, 0),
            new Item("PixWarning_Event_DoubleDepth", 0, 0),
            new Item("PixWarning_Scene_DoubleDepth", 1, 0),
            new Item("PixWarning_Scene_ShaderGPRAllocation", 3, 0),
            new Item("PixWarning_Scene_SqInputArbPriority", 2, 1),
            new Item("PixWarning_Scene_SqGprManagement", 2, 1),
            new Item("PixWarning_Scene_SmallPages", 0, 0),
            new Item("PixWarning_Event_AvoidCenterCentroid1x", 0, 0),
            new Item("PixWarning_Scene_AvoidCenterCentroid1x", 1, 0),
            new Item("PixWarning_Event_AvoidCenterCentroid2x4x", 0, 0),
            new Item("PixWarning_Scene_AvoidCenterCentroid2x4x", 1, 0),
            new Item("PixWarning_Scene_TriClamp", 3, 0),
            new Item("PixWarning_Scene_ClipGuardBand", 3, 0),
            new Item("PixWarning_Scene_Buffer2Frames", 0, 0),
            new Item("PixWarning_Event_HighPrecisionBlendEnable", 0, 0),
            new Item("PixWarning_Scene_HighPrecisionBlendEnable", 1, 0)
        };

        /// <summary>
        /// Has a single entry, which takes one parameter and no integers.
        /// </summary>
        public static Item[] OverviewItems = new Item[] 
        {
            new Item("PixOverview_HierarchicalBenefit", 1, 0)
        };
    };
}
