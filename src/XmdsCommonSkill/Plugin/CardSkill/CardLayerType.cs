namespace XmdsCommonSkill.Plugin.CardSkill;

//卡牌强化叠加规则
public enum CardLayerType : byte
{
    //up to maxLayers entries with the same uniqueID
    Layers = 0,
    //entries with the same uniqueID counted by different numbers
    DiffNums,
    //a new entry replaces the one with the same uniqueID
    REPLACE,
    //a new entry adds its layers to the one with the same uniqueID
    ADD,
}
