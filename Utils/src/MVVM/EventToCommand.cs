/*
 * Declares the EventToCommand class in Utils.MVVM; its body defines no members.
 */
namespace Utils.MVVM
{
    public class EventToCommand
    {
    }
}
