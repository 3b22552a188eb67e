/*
 * Message wrapping a PropertyChangeEventR2B order for use with a pet.
 */
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(267386901)]
public class PetPropertyChangeEventR2B
{
    public PropertyChangeEventR2B Order;
}
