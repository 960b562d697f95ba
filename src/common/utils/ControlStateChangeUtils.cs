/*
 * Declares ControlStateChangeUtils, a public class with no members.
 */
namespace BririRia.common.utils
{
    public class ControlStateChangeUtils
    {
    }
}
