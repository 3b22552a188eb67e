/*
 * Message pairing PetData with an operation. The nested byte enum fixes Add, Delete, Replace and
 * Reset at 0 to 3.
 */
using CommonLang.IO.Attribute;

using XmdsCommon.Plugin;

namespace XmdsCommonServer.Message;

[MessageType(267386898)]
public class PetDataChangeEventR2B
{
    public enum PetDataChangeType : byte
    {
        Add = 0,

        Delete = 1,

        Replace = 2,

        Reset = 3,
    }


    public PetDataChangeType OpType;
    public PetData Data;
}
