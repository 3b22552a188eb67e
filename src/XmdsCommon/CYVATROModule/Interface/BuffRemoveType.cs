/*
 * Lists three ways a buff can be removed, stored as a byte.
 */
namespace XmdsCommon.CYVATROModule.Interface;

public enum BuffRemoveType : byte
{
    Normal,
    Replace,
    Remove
}
