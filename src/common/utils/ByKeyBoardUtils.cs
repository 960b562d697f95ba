/*
 * Applies on-screen keypad presses to a WPF TextBox as if they were typed. A key replaces the
 * current selection or is inserted at the caret, and backspace removes the selection or the
 * character before the caret. The decimal handlers allow at most two places and turn a leading dot
 * into 0., HandleNatureNumber ignores the dot, and all four handlers strip leading zeros. A max
 * other than -1 caps the value by replacing the whole text with max. ByKeyBoardValue turns keypad
 * buttons into the key strings the handlers take, and IsKeyboard recognises button names.
 */
using System;
using System.Windows.Controls;
using BririRia.customize;

namespace BririRia.common.utils
{
    public static class ByKeyBoardUtils
    {
        /// <summary>
        /// 处理数字输入, text不为空时特殊处理
        /// </summary>
        /// <param name="max">最大值</param>
        public static void HandleNumber(string key, TextBox textBox, decimal max = -1)
        {
            if (textBox == null || textBox.IsReadOnly || !textBox.IsEnabled)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(key))
            {
                textBox.Focus();
                return;
            }

            var text = textBox.Text;
            // An empty box, or one whose whole text is selected, is replaced outright, so the
            // first key starts a new value instead of being inserted.
            if (string.IsNullOrWhiteSpace(text) || textBox.SelectedText == textBox.Text)
            {
                if (key == ".")
                {
                    HandleDotInputWhenTextBoxIsEmpty(textBox);
                }
                else
                {
                    // With max 5 and key 8, the box gets RoundAsStringWithDecimalExactly(max, 2)
                    // instead of 8, with the caret at the end.
                    if (max != -1 && Convert.ToDecimal(key) > max)
                    {
                        textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
                        textBox.Focus();
                        textBox.SelectionStart = textBox.Text.Length;
                        textBox.SelectionLength = 0;
                        return;
                    }

                    textBox.Text = key;
                    textBox.Focus();
                    textBox.SelectionStart = 1;
                    textBox.SelectionLength = 0;
                }

                return;
            }

            //select长度
            int selectLength = textBox.SelectionLength;
            //光标前位置
            int beforeIndex = textBox.SelectionStart;

            // text2 is the text with the selection removed, so a dot inside the selection doesn't
            // block a new dot. "1.5" with ".5" selected, plus ".", gives "1." rather than being
            // refused.
            var text2 = text;
            if (selectLength != 0)
            {
                text2 = text.Substring(0, beforeIndex)
                        + text.Substring(beforeIndex + selectLength);
            }

            // A second dot is refused, and the caret and selection are put back as they were.
            if (key == "." && text2.Contains("."))
            {
                textBox.Focus();
                textBox.SelectionStart = beforeIndex;
                textBox.SelectionLength = selectLength;
                return;
            }

            text = text.Substring(0, beforeIndex)
                   + key
                   + text.Substring(beforeIndex + selectLength);
            // The candidate text is built and checked before anything is written. "3.14" with the
            // caret at the end, plus "1", would give "3.141" with three places, so the key is
            // dropped.
            if (IsDecimalDigitsExceed(text))
            {
                //小数点后超过2位
                textBox.Focus();
                textBox.SelectionStart = beforeIndex;
                textBox.SelectionLength = selectLength;
                return;
            }

            // A dot typed at the front gets a zero: "5" with the caret at 0, plus ".", becomes
            // "0.5" with the caret after the dot at index 2.
            if (text.StartsWith("."))
            {
                text = "0" + text;
                // Every branch checks the finished text against max before writing it. A value
                // over the limit is replaced whole by max, with the caret at the end.
                if (max != -1 && Convert.ToDecimal(text) > max)
                {
                    textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
                    textBox.Focus();
                    textBox.SelectionStart = textBox.Text.Length;
                    textBox.SelectionLength = 0;
                    return;
                }

                textBox.Text = text;
                textBox.Focus();
                textBox.SelectionStart = 2;
                textBox.SelectionLength = 0;
            }
            else if (text.StartsWith("0") && !text.StartsWith("0.") && text != "0")
            {
                // Leading zeros are removed unless the text begins "0." or is just "0". "0" with
                // the caret at 1, plus "7", gives "07", which is trimmed to "7".
                while (text.StartsWith("0") && !text.StartsWith("0.") && text != "0")
                {
                    text = text.Substring(1);
                }

                if (max != -1 && Convert.ToDecimal(text) > max)
                {
                    textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
                    textBox.Focus();
                    textBox.SelectionStart = textBox.Text.Length;
                    textBox.SelectionLength = 0;
                    return;
                }

                textBox.Text = text;
                textBox.Focus();
                // The caret moves to index 1 only when the key wasn't typed at the start.
                if (beforeIndex != 0)
                {
                    textBox.SelectionStart = 1;
                }

                textBox.SelectionLength = 0;
            }
            else
            {
                if (max != -1 && Convert.ToDecimal(text) > max)
                {
                    textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
                    textBox.Focus();
                    textBox.SelectionStart = textBox.Text.Length;
                    textBox.SelectionLength = 0;
                    return;
                }

                textBox.Text = text;
                textBox.Focus();
                // With no leading zero, the caret lands right after the inserted key.
                textBox.SelectionStart = beforeIndex + 1;
                textBox.SelectionLength = 0;
            }
        }

        /// <summary>
        /// 处理自然数输入, text不为空时特殊处理
        /// </summary>
        /// <param name="max">最大值</param>
        public static void HandleNatureNumber(string key, TextBox textBox, long max = -1)
        {
            if (textBox == null || textBox.IsReadOnly || !textBox.IsEnabled)
            {
                return;
            }

            // The dot and empty keys only refocus, so the value stays a whole number.
            if (string.IsNullOrWhiteSpace(key) || key == ".")
            {
                textBox.Focus();
                return;
            }

            var text = textBox.Text;
            if (string.IsNullOrWhiteSpace(text) || textBox.SelectedText == textBox.Text)
            {
                // As in HandleNumber, an empty or fully selected box takes the key, or takes max
                // when the key exceeds it.
                if (max != -1 && Convert.ToInt64(key) > max)
                {
                    textBox.Text = Convert.ToString(max);
                    textBox.Focus();
                    textBox.SelectionStart = textBox.Text.Length;
                    textBox.SelectionLength = 0;
                    return;
                }

                textBox.Text = key;
                textBox.Focus();
                textBox.SelectionStart = 1;
                textBox.SelectionLength = 0;
                return;
            }

            int selectLength = textBox.SelectionLength;
            int beforeIndex = textBox.SelectionStart;

            // The key replaces the selection, or is inserted at the caret when nothing is
            // selected.
            text = text.Substring(0, beforeIndex)
                   + key
                   + text.Substring(beforeIndex + selectLength);

            if (text.StartsWith("0") && text != "0")
            {
                // Leading zeros are stripped down to a single 0. "0" plus "0" gives "00", kept as
                // "0"; "0" plus "5" gives "5".
                while (text.StartsWith("0") && text != "0")
                {
                    text = text.Substring(1);
                }

                if (max != -1 && Convert.ToInt64(text) > max)
                {
                    textBox.Text = Convert.ToString(max);
                    textBox.Focus();
                    textBox.SelectionStart = textBox.Text.Length;
                    textBox.SelectionLength = 0;
                    return;
                }

                textBox.Text = text;
                textBox.Focus();
                // After stripping, the caret goes to the end rather than just after the key.
                textBox.SelectionStart = textBox.Text.Length;
                textBox.SelectionLength = 0;
            }
            else
            {
                if (max != -1 && Convert.ToInt64(text) > max)
                {
                    textBox.Text = Convert.ToString(max);
                    textBox.Focus();
                    textBox.SelectionStart = textBox.Text.Length;
                    textBox.SelectionLength = 0;
                    return;
                }

                textBox.Text = text;
                textBox.Focus();
                // With no leading zero, the caret sits just after the inserted key.
                textBox.SelectionStart = beforeIndex + 1;
                textBox.SelectionLength = 0;
            }
        }

        /// <summary>
        /// 处理数字(小数)退格, text长度为1特殊处理
        /// </summary>
        /// <param name="max">最大值</param>
        public static void HandleRemoveForNumber(TextBox textBox, decimal max = -1)
        {
            if (textBox == null || textBox.IsReadOnly || !textBox.IsEnabled)
            {
                return;
            }

            var text = textBox.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                textBox.Focus();
                return;
            }

            // Deleting a fully selected text empties the box.
            if (textBox.SelectedText == textBox.Text)
            {
                textBox.Text = "";
                textBox.Focus();
                return;
            }

            int selectLength = textBox.SelectionLength;
            int beforeIndex = textBox.SelectionStart;
            // With the caret at the start and nothing selected there is nothing before it to
            // delete, so the caret is only restored.
            if (beforeIndex == 0 && selectLength == 0)
            {
                textBox.Focus();
                textBox.SelectionStart = beforeIndex;
                textBox.SelectionLength = selectLength;
                return;
            }

            // A selection is removed as a whole; otherwise the one character left of the caret
            // goes, so "125" with the caret at 2 becomes "15".
            if (selectLength != 0)
            {
                text = text.Substring(0, beforeIndex)
                       + text.Substring(beforeIndex + selectLength);
            }
            else
            {
                text = text.Substring(0, beforeIndex - 1)
                       + text.Substring(beforeIndex + selectLength);
            }

            if (text == "")
            {
                textBox.Text = "";
                textBox.Focus();
            }
            else if (text.StartsWith("."))
            {
                // Deleting the digit before the dot leaves a leading dot, which gets a zero: "5.2"
                // with the caret at 1 becomes "0.2", with the caret before the dot.
                text = "0" + text;
                // The max check still runs on the shortened text, as in the typing handlers.
                if (max != -1 && Convert.ToDecimal(text) > max)
                {
                    textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
                    textBox.Focus();
                    textBox.SelectionStart = textBox.Text.Length;
                    textBox.SelectionLength = 0;
                    return;
                }

                textBox.Text = text;
                textBox.Focus();
                textBox.SelectionStart = 1;
                textBox.SelectionLength = 0;
            }
            else if (text.StartsWith("0") && !text.StartsWith("0.") && text != "0")
            {
                // Deleting a leading digit can expose zeros: "105" with the caret at 1 becomes
                // "05" and then "5", while "10" becomes "0", which is kept.
                while (text.StartsWith("0") && !text.StartsWith("0.") && text != "0")
                {
                    text = text.Substring(1);
                }

                if (max != -1 && Convert.ToDecimal(text) > max)
                {
                    textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
                    textBox.Focus();
                    textBox.SelectionStart = textBox.Text.Length;
                    textBox.SelectionLength = 0;
                    return;
                }

                textBox.Text = text;
                textBox.Focus();
                // The caret moves one place left of where it was, whatever was deleted or trimmed.
                if (beforeIndex != 0)
                {
                    textBox.SelectionStart = beforeIndex - 1;
                }

                textBox.SelectionLength = 0;
            }
            else
            {
                if (max != -1 && Convert.ToDecimal(text) > max)
                {
                    textBox.Text = MathCalculateUtil.RoundAsStringWithDecimalExactly(max, 2);
                    textBox.Focus();
                    textBox.SelectionStart = textBox.Text.Length;
                    textBox.SelectionLength = 0;
                    return;
                }

                textBox.Text = text;
                textBox.Focus();
                if (beforeIndex != 0)
                {
                    textBox.SelectionStart = beforeIndex - 1;
                }

                textBox.SelectionLength = 0;
            }
        }

        /// <summary>
        /// 处理自然数退格, text长度为1特殊处理
        /// </summary>
        /// <param name="max">最大值</param>
        public static void HandleRemoveForNatureNumber(TextBox textBox, long max = -1)
        {
            if (textBox == null || textBox.IsReadOnly || !textBox.IsEnabled)
            {
                return;
            }

            var text = textBox.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                textBox.Focus();
                return;
            }

            if (textBox.SelectedText == textBox.Text)
            {
                textBox.Text = "";
                textBox.Focus();
                return;
            }

            int selectLength = textBox.SelectionLength;
            int beforeIndex = textBox.SelectionStart;
            if (selectLength == 0 && beforeIndex == 0)
            {
                textBox.Focus();
                textBox.SelectionStart = beforeIndex;
                textBox.SelectionLength = selectLength;
                return;
            }

            // The same deletion rules as HandleRemoveForNumber apply, without the dot case: "105"
            // with the caret at 1 becomes "5", and "10" becomes "0".
            if (selectLength != 0)
            {
                text = text.Substring(0, beforeIndex)
                       + text.Substring(beforeIndex + selectLength);
            }
            else
            {
                text = text.Substring(0, beforeIndex - 1)
                       + text.Substring(beforeIndex + selectLength);
            }

            if (text == "")
            {
                textBox.Text = "";
                textBox.Focus();
            }
            else if (text.StartsWith("0") && text != "0")
            {
                while (text.StartsWith("0") && text != "0")
                {
                    text = text.Substring(1);
                }

                if (max != -1 && Convert.ToInt64(text) > max)
                {
                    textBox.Text = Convert.ToString(max);
                    textBox.Focus();
                    textBox.SelectionStart = textBox.Text.Length;
                    textBox.SelectionLength = 0;
                    return;
                }

                textBox.Text = text;
                textBox.Focus();
                if (beforeIndex != 0)
                {
                    textBox.SelectionStart = beforeIndex - 1;
                }

                textBox.SelectionLength = 0;
            }
            else
            {
                if (max != -1 && Convert.ToInt64(text) > max)
                {
                    textBox.Text = Convert.ToString(max);
                    textBox.Focus();
                    textBox.SelectionStart = textBox.Text.Length;
                    textBox.SelectionLength = 0;
                    return;
                }

                textBox.Text = text;
                textBox.Focus();
                if (beforeIndex != 0)
                {
                    textBox.SelectionStart = beforeIndex - 1;
                }

                textBox.SelectionLength = 0;
            }
        }

        private static void HandleDotInputWhenTextBoxIsEmpty(TextBox textBox)
        {
            // Used both for an empty box and a fully selected one. The caret goes after the dot at
            // index 2, so the next digit becomes the first decimal place.
            textBox.Text = "0.";
            textBox.Focus();
            textBox.SelectionStart = 2;
            textBox.SelectionLength = 0;
        }

        private static bool IsDecimalDigitsExceed(string text)
        {
            // Counts the characters after the first dot: "1.234" has three and exceeds the limit,
            // while "1.23" does not. Text without a dot never exceeds.
            if (text.Contains(".") && text.Substring(text.IndexOf(".") + 1).Length > 2)
            {
                return true;
            }

            return false;
        }

        public static string ByKeyBoardValue(ByKeyBoard byKeyBoard)
        {
            // Backspace maps to "-" and Ok maps to "Ok"; any other enum value throws
            // ArgumentOutOfRangeException.
            switch (byKeyBoard)
            {
                case ByKeyBoard.D1:
                    return "1";
                case ByKeyBoard.D2:
                    return "2";
                case ByKeyBoard.D3:
                    return "3";
                case ByKeyBoard.D4:
                    return "4";
                case ByKeyBoard.D5:
                    return "5";
                case ByKeyBoard.D6:
                    return "6";
                case ByKeyBoard.D7:
                    return "7";
                case ByKeyBoard.D8:
                    return "8";
                case ByKeyBoard.D9:
                    return "9";
                case ByKeyBoard.D0:
                    return "0";
                case ByKeyBoard.Backspace:
                    return "-";
                case ByKeyBoard.Ok:
                    return "Ok";
                case ByKeyBoard.C:
                    return "C";
                case ByKeyBoard.Point:
                    return ".";
                default:
                    throw new ArgumentOutOfRangeException(nameof(byKeyBoard), byKeyBoard, null);
            }
        }

        public static bool IsKeyboard(string uid)
        {
            // Matches the ten digit names, Point, C and Backspace exactly and case-sensitively; Ok
            // is not among them.
            return uid == "D1" || uid == "D2" || uid == "D3" || uid == "D4" || uid == "D5" || uid == "D6" || uid == "D7"
                   || uid == "D8" || uid == "D9" || uid == "D0" || uid == "Point" || uid == "C" || uid == "Backspace";
        }
    }
}
