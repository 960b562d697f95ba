/*
 * Lists the on-screen number pad keys: ten digits plus Backspace, Ok, C and Point.
 */
namespace BririRia.customize
{
    /// <summary>
    /// 屏幕数字键盘的按键
    /// </summary>
    public enum ByKeyBoard
    {
        D0,
        D1,
        D2,
        D3,
        D4,
        D5,
        D6,
        D7,
        D8,
        D9,
        Backspace,
        Ok,
        C,
        Point
    }
}
