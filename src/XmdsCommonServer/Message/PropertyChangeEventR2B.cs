/*
 * Order to change HP or NPC by a flat value or a percent. It carries a duration and a timestamp.
 * Both enums are byte-sized.
 */
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(267386896)]
public class PropertyChangeEventR2B
{
    public enum PropertyChangeType : byte
    {
        HP = 0,
        NPC = 1,
    }

    public enum ValueType : byte
    {
        Value = 0,
        Percent = 1,
    }

    public PropertyChangeType ChangeType;

    public ValueType ChangeValueType;

    public int ChangeValue;

    public int Duration;

    public long TimestampMS;
}
