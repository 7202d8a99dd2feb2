/*
 * Icon kinds for the view layer; Shield is the only member.
 */
namespace DraviDor.View
{
    public enum IconType
    {
        Shield
    }
}
