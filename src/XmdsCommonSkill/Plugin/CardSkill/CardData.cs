using CommonLang.IO;
using CommonLang.IO.Attribute;

using System;

using CommonAI.Data;

using XmdsCommon.CYVATROModule.Interface;
using XmdsCommonServer.XLS.Data;

namespace XmdsCommonSkill.Plugin.CardSkill;

/// <summary>
/// Byte-backed so it fits in a single byte.
/// </summary>
public enum CreateCardBallSource : byte
{
    Normal,

    //卡片逻辑内部自动添加
    CardLogic,
}

//卡片权重计算类型
public enum CardRateChgType : byte
{
    //增加
    Add = 0,
    //减少
    Del,
    //设置
    Set,
    //翻倍
    Double
}

//卡片特效强化类型
public enum CardStrengthenType : byte
{
    /// <summary>
    /// Max marks the end of the list; new kinds go before it.
    /// </summary>
    None = 0,
    Dmg = 1,    //伤害
    Heal,       //治疗护盾
    HuDun,      //获得护盾
    Shield,     //被抵消伤害
    Max,
};
