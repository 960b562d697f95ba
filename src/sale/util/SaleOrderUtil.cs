/*
 * Moves keyboard focus between the text boxes of rows shown in a ListView whose items are the
 * given ModifiableSaleProduct collection, so a sale line can be edited from the keyboard.
 * DealKeyDown takes the arguments of a KeyDown handler: the sending box's Tag must hold its row's
 * item, which locates the row, and that row's text boxes are fetched as a list whose positions 0
 * to 10 act as fixed slots. Enter or Tab steps forward through the slots, Up and Down move within
 * a column of slots and then between rows, and leaving the last or first row wraps around. Space
 * is swallowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using BririRia.app;
using BririRia.common;
using BririRia.sale.model;

namespace BririRia.sale.util
{
    public static class SaleOrderUtil
    {
        /// <summary>
        /// Which key acts is read from Keyboard.IsKeyDown, the live keyboard state, not from e.Key;
        /// only Space is tested on e.Key. Each branch that moves focus marks the event handled so
        /// the text box and default Tab navigation do not also act on it.
        /// </summary>
        public static void DealKeyDown(object sender, KeyEventArgs e, ObservableCollection<ModifiableSaleProduct> observedModifiableSaleProducts, ListView modifyProductListBox)
        {
            try
            {
                if (e.Key == Key.Space)
                {
                    // Space is consumed before reaching the box, so no space can be typed into
                    // these fields.
                    e.Handled = true;
                }
                else
                {
                    // A sender that is not a TextBox throws here and ends in the catch at the
                    // bottom.
                    TextBox modifyCnt = (TextBox)sender;
                    // Forward order within a row: 0 to the first visible of 1, 2, 3; 1 or 2 to 3;
                    // 3 to the first visible of 5, 7, 9; 5 to 6; 7 to 8; 9 to 10; 6 to a visible
                    // 7; 8 to a visible 9. Anything else continues to the next row.
                    if (Keyboard.IsKeyDown(Key.Enter) || Keyboard.IsKeyDown(Key.Tab))
                    {
                        e.Handled = true;
                        // The Tag ties the box to its row's item; a box without one is ignored,
                        // though the key is already handled.
                        ModifiableSaleProduct msp = modifyCnt.Tag as ModifiableSaleProduct;
                        if (msp == null)
                            return;
                        // An item missing from the collection gives -1, and the Items lookup below
                        // then throws into the catch.
                        int lineNo = observedModifiableSaleProducts.IndexOf(msp);
                        // The row's text boxes in the order ControlHelper returns them; the code
                        // reads indexes up to 10, so a row must yield at least eleven boxes.
                        List<TextBox> tbs = ControlHelper.GetChildObjects<TextBox>(modifyProductListBox.ItemContainerGenerator.ContainerFromItem(modifyProductListBox.Items[lineNo]), "");
                        //from cnt to price
                        if (tbs[0] == modifyCnt)
                        {
                            // Slot 3 is the last resort and is focused even when hidden.
                            if (tbs[1].IsVisible)
                                tbs[1].Focus();
                            else if (tbs[2].IsVisible)
                                tbs[2].Focus();
                            else
                                tbs[3].Focus();
                            return;
                        }
                        //from zprice or tprice to price
                        else if (tbs[1] == modifyCnt || tbs[2] == modifyCnt)
                        {
                            // Slots 1 and 2 both go to slot 3 without a visibility check.
                            tbs[3].Focus();
                            return;
                        }
                        //from price to zcnt or tcnt or zekj
                        else if (tbs[3] == modifyCnt)
                        {
                            // When none of 5, 7 and 9 is visible, this branch does not return and
                            // control falls through to the next row.
                            if (tbs[5].IsVisible)
                            {
                                tbs[5].Focus();
                                return;
                            }
                            else if (tbs[7].IsVisible)
                            {
                                tbs[7].Focus();
                                return;
                            }
                            else if (tbs[9].IsVisible)
                            {
                                tbs[9].Focus();
                                return;
                            }
                        }
                        //from zprice to zcnt
                        else if (tbs[5] == modifyCnt)
                        {
                            // Slots 5, 7 and 9 each go to the slot right after them without
                            // checking visibility.
                            tbs[6].Focus();
                            return;
                        }
                        //from tprice to tcnt
                        else if (tbs[7] == modifyCnt)
                        {
                            tbs[8].Focus();
                            return;
                        }
                        //from zekj to zekj
                        else if (tbs[9] == modifyCnt)
                        {
                            tbs[10].Focus();
                            return;
                        }
                        //from zcnt to tcnt or zekj
                        else if (tbs[6] == modifyCnt)
                        {
                            // Slot 6 stays in the row only if slot 7 is visible; otherwise it
                            // falls through to the next row, as slot 8 does when slot 9 is hidden.
                            if (tbs[7].IsVisible)
                            {
                                tbs[7].Focus();
                                return;
                            }
                        }
                        //from tcnt to zekj
                        else if (tbs[8] == modifyCnt)
                        {
                            if (tbs[9].IsVisible)
                            {
                                tbs[9].Focus();
                                return;
                            }
                        }
                        //next line cnt
                        if (lineNo != observedModifiableSaleProducts.Count - 1)
                            lineNo++;
                        else
                            lineNo = 0;
                        // Reached from slot 3, 6 or 8 when their forward targets are hidden, and
                        // always from slots 4 and 10, which have no branch. The row index has
                        // moved one forward, wrapping from the last row to row 0; with a single
                        // row lineNo stays 0, so focus returns to the same row.
                        List<TextBox> tbs1 = ControlHelper.GetChildObjects<TextBox>(modifyProductListBox.ItemContainerGenerator.ContainerFromItem(modifyProductListBox.Items[lineNo]), "");
                        // In the new row IsSz takes slot 4 and IsTy slot 0 without a visibility
                        // check; other rows take the first visible of 0, 1, 2, and if none is
                        // visible focus does not move.
                        if (observedModifiableSaleProducts[lineNo].SaleProduct.IsSz)
                            tbs1[4].Focus();
                        else if (observedModifiableSaleProducts[lineNo].SaleProduct.IsTy)
                            tbs1[0].Focus();
                        else if (tbs1[0].IsVisible)
                            tbs1[0].Focus();
                        else if (tbs1[1].IsVisible)
                            tbs1[1].Focus();
                        else if (tbs1[2].IsVisible)
                            tbs1[2].Focus();
                    }
                    else if (Keyboard.IsKeyDown(Key.Up))
                    {
                        // Up and Down with a single row only swallow the key; the Enter branch has
                        // no such check.
                        e.Handled = true;
                        if (observedModifiableSaleProducts.Count == 1)
                            return;
                        ModifiableSaleProduct msp = modifyCnt.Tag as ModifiableSaleProduct;
                        if (msp == null)
                            return;
                        int lineNo = observedModifiableSaleProducts.IndexOf(msp);
                        List<TextBox> tbs = ControlHelper.GetChildObjects<TextBox>(modifyProductListBox.ItemContainerGenerator.ContainerFromItem(modifyProductListBox.Items[lineNo]), "");
                        // lastCaretIndex records the column group being left, slot 0, slot 1 or 2,
                        // or slot 3, with slot 4 counted as 3; it picks the target in the row
                        // above.
                        int lastCaretIndex = 0;
                        if (tbs[0] == modifyCnt)
                        {
                            lastCaretIndex = 0;
                        }
                        else if (tbs[1] == modifyCnt)
                        {
                            lastCaretIndex = 1;
                        }
                        else if (tbs[2] == modifyCnt)
                        {
                            lastCaretIndex = 2;
                        }
                        else if (tbs[3] == modifyCnt)
                        {
                            lastCaretIndex = 3;
                        }
                        else if (tbs[4] == modifyCnt)
                        {
                            lastCaretIndex = 3;
                        }
                        else if (tbs[5] == modifyCnt)
                        {
                            // Slots 5 to 10 stay in the row and step upward: odd slots lead back
                            // toward slot 0 and even slots toward slot 3, each first trying the
                            // slot two below when visible. E.g. Up in slot 9 with slot 7 hidden
                            // lands on slot 0.
                            tbs[0].Focus();
                            return;
                        }
                        else if (tbs[6] == modifyCnt)
                        {
                            tbs[3].Focus();
                            return;
                        }
                        else if (tbs[7] == modifyCnt)
                        {
                            if (tbs[5].IsVisible)
                                tbs[5].Focus();
                            else
                                tbs[0].Focus();
                            return;
                        }
                        else if (tbs[8] == modifyCnt)
                        {
                            if (tbs[6].IsVisible)
                                tbs[6].Focus();
                            else
                                tbs[3].Focus();
                            return;
                        }
                        else if (tbs[9] == modifyCnt)
                        {
                            if (tbs[7].IsVisible)
                                tbs[7].Focus();
                            else
                                tbs[0].Focus();
                            return;
                        }
                        else if (tbs[10] == modifyCnt)
                        {
                            if (tbs[8].IsVisible)
                                tbs[8].Focus();
                            else
                                tbs[3].Focus();
                            return;
                        }
                        //previous line cnt
                        if (lineNo == 0)
                            lineNo = observedModifiableSaleProducts.Count - 1;
                        else
                            lineNo--;
                        // Previous row, wrapping from row 0 to the last row.
                        List<TextBox> tbs1 = ControlHelper.GetChildObjects<TextBox>(modifyProductListBox.ItemContainerGenerator.ContainerFromItem(modifyProductListBox.Items[lineNo]), "");
                        // IsSz and IsTy rows override the column and take slot 4 or slot 0.
                        if (observedModifiableSaleProducts[lineNo].SaleProduct.IsSz)
                            tbs1[4].Focus();
                        else if (observedModifiableSaleProducts[lineNo].SaleProduct.IsTy)
                            tbs1[0].Focus();
                        else if (lastCaretIndex == 0)
                        {
                            // From column 0 the lowest visible slot of that column in the row
                            // above is chosen, trying 9, 7, 5, then 0, then 2.
                            if (tbs1[9].IsVisible)
                                tbs1[9].Focus();
                            else if (tbs1[7].IsVisible)
                                tbs1[7].Focus();
                            else if (tbs1[5].IsVisible)
                                tbs1[5].Focus();
                            else if (tbs1[0].IsVisible)
                                tbs1[0].Focus();
                            else if (tbs1[2].IsVisible)
                                tbs1[2].Focus();
                        }
                        else if (lastCaretIndex == 1 || lastCaretIndex == 2)
                        {
                            // From slot 1 or 2 it tries 8, 6, 2, 1, and falls back to slot 3 even
                            // if hidden.
                            if (tbs1[8].IsVisible)
                                tbs1[8].Focus();
                            else if (tbs1[6].IsVisible)
                                tbs1[6].Focus();
                            else if (tbs1[2].IsVisible)
                                tbs1[2].Focus();
                            else if (tbs1[1].IsVisible)
                                tbs1[1].Focus();
                            else
                                tbs1[3].Focus();
                        }
                        else if (lastCaretIndex == 3)
                        {
                            // From column 3 it tries 10, 8, 6, then 3; if none is visible focus
                            // stays where it is.
                            if (tbs1[10].IsVisible)
                                tbs1[10].Focus();
                            else if (tbs1[8].IsVisible)
                                tbs1[8].Focus();
                            else if (tbs1[6].IsVisible)
                                tbs1[6].Focus();
                            else if (tbs1[3].IsVisible)
                                tbs1[3].Focus();
                        }
                    }
                    else if (Keyboard.IsKeyDown(Key.Down))
                    {
                        e.Handled = true;
                        if (observedModifiableSaleProducts.Count == 1)
                            return;
                        ModifiableSaleProduct msp = modifyCnt.Tag as ModifiableSaleProduct;
                        if (msp == null)
                            return;
                        int lineNo = observedModifiableSaleProducts.IndexOf(msp);
                        List<TextBox> tbs = ControlHelper.GetChildObjects<TextBox>(modifyProductListBox.ItemContainerGenerator.ContainerFromItem(modifyProductListBox.Items[lineNo]), "");
                        // Here lastCaretIndex holds the exact slot being left when no lower slot
                        // in this row is visible, and that slot decides the target in the next
                        // row.
                        int lastCaretIndex = 0;
                        if (tbs[0] == modifyCnt)
                        {
                            // From slot 0, Down first tries 5, 7, 9 within the row before leaving
                            // it.
                            if (tbs[5].IsVisible)
                            {
                                tbs[5].Focus();
                                return;
                            }
                            else if (tbs[7].IsVisible)
                            {
                                tbs[7].Focus();
                                return;
                            }
                            else if (tbs[9].IsVisible)
                            {
                                tbs[9].Focus();
                                return;
                            }
                            lastCaretIndex = 0;
                        }
                        else if (tbs[1] == modifyCnt || tbs[2] == modifyCnt)
                        {
                            // From slot 1 or 2 it tries 6, 7, 9, then records which of the two was
                            // left.
                            if (tbs[6].IsVisible)
                            {
                                tbs[6].Focus();
                                return;
                            }
                            else if (tbs[7].IsVisible)
                            {
                                tbs[7].Focus();
                                return;
                            }
                            else if (tbs[9].IsVisible)
                            {
                                tbs[9].Focus();
                                return;
                            }
                            lastCaretIndex = tbs[1] == modifyCnt ? 1 : 2;
                        }
                        else if (tbs[3] == modifyCnt)
                        {
                            // From slot 3 it tries 6, 8, 10.
                            if (tbs[6].IsVisible)
                            {
                                tbs[6].Focus();
                                return;
                            }
                            else if (tbs[8].IsVisible)
                            {
                                tbs[8].Focus();
                                return;
                            }
                            else if (tbs[10].IsVisible)
                            {
                                tbs[10].Focus();
                                return;
                            }
                            lastCaretIndex = 3;
                        }
                        else if (tbs[4] == modifyCnt)
                        {
                            // Slot 4, like slots 9 and 10 below, has nothing under it and goes
                            // straight to the next row, treated as column 3.
                            lastCaretIndex = 3;
                        }
                        else if (tbs[5] == modifyCnt)
                        {
                            // From slot 5 it tries 7 then 9.
                            if (tbs[7].IsVisible)
                            {
                                tbs[7].Focus();
                                return;
                            }
                            else if (tbs[9].IsVisible)
                            {
                                tbs[9].Focus();
                                return;
                            }
                            lastCaretIndex = 5;
                        }
                        else if (tbs[6] == modifyCnt)
                        {
                            // From slot 6 it tries 8 then 10.
                            if (tbs[8].IsVisible)
                            {
                                tbs[8].Focus();
                                return;
                            }
                            else if (tbs[10].IsVisible)
                            {
                                tbs[10].Focus();
                                return;
                            }
                            lastCaretIndex = 6;
                        }
                        else if (tbs[7] == modifyCnt)
                        {
                            if (tbs[9].IsVisible)
                            {
                                tbs[9].Focus();
                                return;
                            }
                            lastCaretIndex = 7;
                        }
                        else if (tbs[8] == modifyCnt)
                        {
                            if (tbs[10].IsVisible)
                            {
                                tbs[10].Focus();
                                return;
                            }
                            lastCaretIndex = 8;
                        }
                        else if (tbs[9] == modifyCnt)
                        {
                            lastCaretIndex = 9;
                        }
                        else if (tbs[10] == modifyCnt)
                        {
                            lastCaretIndex = 10;
                        }
                        //next line cnt
                        if (lineNo == observedModifiableSaleProducts.Count - 1)
                            lineNo = 0;
                        else
                            lineNo++;
                        // Next row, wrapping from the last row to row 0.
                        List<TextBox> tbs1 = ControlHelper.GetChildObjects<TextBox>(modifyProductListBox.ItemContainerGenerator.ContainerFromItem(modifyProductListBox.Items[lineNo]), "");
                        // IsSz and IsTy rows again override the recorded slot.
                        if (observedModifiableSaleProducts[lineNo].SaleProduct.IsSz)
                            tbs1[4].Focus();
                        else if (observedModifiableSaleProducts[lineNo].SaleProduct.IsTy)
                            tbs1[0].Focus();
                        else if (lastCaretIndex == 0 || lastCaretIndex == 5 || lastCaretIndex == 7 || lastCaretIndex == 9)
                        {
                            // Slots 0, 5, 7 and 9 land on the first visible of 0, 1, 2; slots 1, 2
                            // and 6 prefer 1, 2, then 0.
                            if (tbs1[0].IsVisible)
                                tbs1[0].Focus();
                            else if (tbs1[1].IsVisible)
                                tbs1[1].Focus();
                            else if (tbs1[2].IsVisible)
                                tbs1[2].Focus();
                        }
                        else if (lastCaretIndex == 6 || lastCaretIndex == 1 || lastCaretIndex == 2)
                        {
                            if (tbs1[1].IsVisible)
                                tbs1[1].Focus();
                            else if (tbs1[2].IsVisible)
                                tbs1[2].Focus();
                            else if (tbs1[0].IsVisible)
                                tbs1[0].Focus();
                        }
                        else if (lastCaretIndex == 3 || lastCaretIndex == 8 || lastCaretIndex == 10)
                        {
                            // Slots 3, 4, 8 and 10 land on slot 3 unconditionally; e.g. Down from
                            // slot 8 with slot 10 hidden records 8 and focuses slot 3 of the next
                            // row.
                            tbs1[3].Focus();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the handler, such as a failed cast or a short list of boxes, is
                // logged with its stack trace and not rethrown to the caller.
                App.log.Error(ex.Message);
                App.log.Error(ex.StackTrace);
            }
        }
    }
}
