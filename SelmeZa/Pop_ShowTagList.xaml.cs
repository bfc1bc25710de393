/*
 * Shows the shared price-tag request list, Request_Price_tag.DataList, in a square popup. The user
 * can delete a row from the b_ptag table, pick a row for editing, or re-sort the list by column.
 * Tapping a row asks whether to delete or edit. Delete runs a DELETE by the row's Str5 index and
 * removes the item from the shared list. Edit copies Str2 and Str4 into
 * Common_Datas.Selected_Price and Selected_Barcode and closes, while exit clears both values
 * before closing. Because the list is sorted and shrunk in place, every change rebinds ItemsSource
 * so the view redraws.
 */
using SelmeZa.CustomCS;
using SelmeZa.ModelCS;
using System;
using System.Collections.Generic;
using System.Reflection;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    
    public partial class Pop_ShowTagList : Popup
    {
        /// <summary>
        /// Row count shown in the title. It starts from the constructor's string rather than
        /// DataList.Count, and drops by one after each successful delete.
        /// </summary>
        int l_listcnt;
        /// <summary>
        /// l_tcnt must be an integer string, or int.Parse throws FormatException. It is parsed once
        /// for the counter and also appended as-is to the title.
        /// </summary>
        public Pop_ShowTagList(string l_tcnt)
        {
            l_listcnt = int.Parse(l_tcnt);
            // The popup is a square sized to the shorter screen side, so 1080 by 1920 gives 1080
            // by 1080 in either orientation. The size is stored before InitializeComponent builds
            // the markup.
            if (App.ScreenWidth < App.ScreenHeight)
            { this.Resources["dPopSize"] = new Size(App.ScreenWidth, App.ScreenWidth); }
            else
            { this.Resources["dPopSize"] = new Size(App.ScreenHeight, App.ScreenHeight); }

            InitializeComponent();
            // The count is appended to whatever title the markup set, so "(5)건" follows the XAML
            // text.
            L_Title.Text += " (" + l_tcnt + ")건";
            LV_SearchList.SelectedItem = null;
            // The view binds the shared static list itself, so deletes and sorts here change
            // Request_Price_tag.DataList, not a copy.
            LV_SearchList.ItemsSource = Request_Price_tag.DataList;
        }

        private async void LV_SearchList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The list is disabled and this handler detached first, so another tap can't re-enter
            // during the awaits. This also stops clearing ItemsSource or SelectedItem from firing
            // the handler again. Every exit path reattaches it.
            LV_SearchList.IsEnabled = false;
            LV_SearchList.ItemSelected -= LV_SearchList_ItemSelected;
            Model_StockSearchBM item = (Model_StockSearchBM)e.SelectedItem;
            LV_SearchList.ItemsSource = null;
            // Context label built from the warehouse plus the type and method name, passed to
            // ExeNonQuery along with the query.
            string curpage = "[" + Common_Datas.Selected_WH + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string query = string.Empty;

            if (e.SelectedItem != null)
            {
                LV_SearchList.SelectedItem = null;
                // DisplayAlert returns true for the accept button 삭제 (delete) and false for 수정
                // (edit). The message says the back button also leads to edit, which is the false
                // branch.
                bool answer = await Application.Current.MainPage.DisplayAlert(Common_Datas.GetAppName, "수정 또는 삭제 합니다. \r\n(뒤로가기를 누르면 수정으로 이동합니다.)", "삭제", "수정");
                if (answer)
                {
                    // An empty shared list means there is nothing to delete, so the view and
                    // handler are restored before returning.
                    if (Request_Price_tag.DataList.Count == 0)
                    {
                        await Application.Current.MainPage.DisplayAlert(Common_Datas.GetAppName, "삭제할 항목이 없습니다.", "확인");
                        LV_SearchList.ItemsSource = Request_Price_tag.DataList;
                        LV_SearchList.IsEnabled = true;
                        LV_SearchList.ItemSelected += LV_SearchList_ItemSelected;
                        return;
                    }

                    string tmp_idx = item.Str5;

                    long idx_value;
                    // If Str5 isn't a valid long, idx_value is 0 and the query text is still
                    // built. The ternary below then never runs it and uses -1 as the result.
                    bool idx_valid = long.TryParse(tmp_idx, out idx_value);
                    query = "DELETE FROM b_ptag WHERE idx = " + idx_value.ToString() + " ";

                    // -1 marks failure, both from ExeNonQuery and for an unparsable idx. Any other
                    // result, including 0, takes the success path and removes the item.
                    int iResult = idx_valid ? await Common_Datas.ExeNonQuery(curpage, query, (int)Define.DBCon.DefaultCon) : -1;

                    if (iResult == -1)
                    {
                        await Application.Current.MainPage.DisplayAlert(Common_Datas.GetAppName, "삭제에 실패했습니다. 다시 시도해주세요.", "확인");
                        LV_SearchList.ItemsSource = Request_Price_tag.DataList;
                        LV_SearchList.IsEnabled = true;
                        LV_SearchList.ItemSelected += LV_SearchList_ItemSelected;
                        return;
                    }

                    // The in-memory item is removed only after the database call succeeded, so a
                    // failed delete leaves the list unchanged.
                    Request_Price_tag.DataList.Remove(item);

                    // Setting ItemsSource to null and then back forces the ListView to re-read a
                    // list that raises no change events. This is queued on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LV_SearchList.ItemsSource = null;
                        LV_SearchList.ItemsSource = Request_Price_tag.DataList;
                    });
                    LV_SearchList.SelectedItem = null;
                    l_listcnt--;
                    // The title is rewritten in full rather than appended to, so repeated deletes
                    // don't stack counts.
                    L_Title.Text = "가격표 출력 요청 리스트 (" + l_listcnt.ToString() + ")건";
                }
                else
                {
                    // Edit path: Str2 and Str4 go into the static Common_Datas fields before
                    // Dismiss, and the popup closes with an empty result string.
                    Common_Datas.Selected_Price = item.Str2;
                    Common_Datas.Selected_Barcode = item.Str4;
                    Dismiss("");
                }
            }

            // Reached after a completed delete, after the edit path's Dismiss, and when the
            // selection was null.
            LV_SearchList.IsEnabled = true;
            LV_SearchList.ItemSelected += LV_SearchList_ItemSelected;
        }

        private void B_Exit_Clicked(object sender, EventArgs e)
        {
            // Clearing both values first means no edit pick from an earlier selection is left
            // behind on exit.
            Common_Datas.Selected_Price = string.Empty;
            Common_Datas.Selected_Barcode = string.Empty;
            LV_SearchList.SelectedItem = null;
            LV_SearchList.ItemsSource = null;
            Dismiss("");
        }

        /// <summary>
        /// Each of the four header buttons sorts by one column, chosen by its Text. A button has
        /// three looks: LightGray with black text (not sorting), DarkGray with white (ascending)
        /// and DarkGray with black (descending). From LightGray or descending a tap sorts
        /// ascending; from ascending it sorts descending. So tapping 품목명 three times gives
        /// ascending, descending, ascending, and the other three buttons are reset to LightGray.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            switch (((Button)sender).Text)
            {
                case "품목명":
                    if (btn.BackgroundColor.Equals(Color.LightGray) || (btn.BackgroundColor.Equals(Color.DarkGray) && btn.TextColor.Equals(Color.Black)))
                    {
                        btn.BackgroundColor = Color.DarkGray;
                        btn.TextColor = Color.White;
                        // Str1 is read through reflection and compared with
                        // Comparer<object>.Default, so values are ordered as strings.
                        Request_Price_tag.DataList.Sort((a, b) => Comparer<object>.Default.Compare(typeof(Model_StockSearchBM).GetProperty("Str1").GetValue(a), typeof(Model_StockSearchBM).GetProperty("Str1").GetValue(b)));

                        B_But2.BackgroundColor = Color.LightGray;
                        B_But2.TextColor = Color.Black;
                        B_But3.BackgroundColor = Color.LightGray;
                        B_But3.TextColor = Color.Black;
                        B_But4.BackgroundColor = Color.LightGray;
                        B_But4.TextColor = Color.Black;
                    }
                    else
                    {
                        btn.BackgroundColor = Color.DarkGray;
                        btn.TextColor = Color.Black;
                        // Swapping a and b in the comparer reverses the order for descending.
                        Request_Price_tag.DataList.Sort((a, b) => Comparer<object>.Default.Compare(typeof(Model_StockSearchBM).GetProperty("Str1").GetValue(b), typeof(Model_StockSearchBM).GetProperty("Str1").GetValue(a)));

                        B_But2.BackgroundColor = Color.LightGray;
                        B_But2.TextColor = Color.Black;
                        B_But3.BackgroundColor = Color.LightGray;
                        B_But3.TextColor = Color.Black;
                        B_But4.BackgroundColor = Color.LightGray;
                        B_But4.TextColor = Color.Black;
                    }
                    break;
                case "금액":
                    if (btn.BackgroundColor.Equals(Color.LightGray) || (btn.BackgroundColor.Equals(Color.DarkGray) && btn.TextColor.Equals(Color.Black)))
                    {
                        btn.BackgroundColor = Color.DarkGray;
                        btn.TextColor = Color.White;

                        Request_Price_tag.DataList.Sort((a, b) => {
                            // Amounts are parsed to double, so "9,000" sorts before "10,000", the
                            // reverse of text order. Thousands separators and a decimal point
                            // follow the current culture. A sign, spaces or an empty string throws
                            // FormatException out of the handler.
                            double A_Value = Double.Parse(a.Str2, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands);
                            double B_Value = Double.Parse(b.Str2, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands);
                            return A_Value.CompareTo(B_Value);
                        });

                        B_But1.BackgroundColor = Color.LightGray;
                        B_But1.TextColor = Color.Black;
                        B_But3.BackgroundColor = Color.LightGray;
                        B_But3.TextColor = Color.Black;
                        B_But4.BackgroundColor = Color.LightGray;
                        B_But4.TextColor = Color.Black;
                    }
                    else
                    {
                        btn.BackgroundColor = Color.DarkGray;
                        btn.TextColor = Color.Black;

                        Request_Price_tag.DataList.Sort((a, b) => {
                            double A_Value = Double.Parse(a.Str2, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands);
                            double B_Value = Double.Parse(b.Str2, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands);
                            return B_Value.CompareTo(A_Value);
                        });

                        B_But1.BackgroundColor = Color.LightGray;
                        B_But1.TextColor = Color.Black;
                        B_But3.BackgroundColor = Color.LightGray;
                        B_But3.TextColor = Color.Black;
                        B_But4.BackgroundColor = Color.LightGray;
                        B_But4.TextColor = Color.Black;
                    }
                    break;
                case "할인율":
                    if (btn.BackgroundColor.Equals(Color.LightGray) || (btn.BackgroundColor.Equals(Color.DarkGray) && btn.TextColor.Equals(Color.Black)))
                    {
                        btn.BackgroundColor = Color.DarkGray;
                        btn.TextColor = Color.White;
                        // Discount values in Str3 are compared as text, so "10" comes before "9"
                        // in ascending order.
                        Request_Price_tag.DataList.Sort((a, b) => Comparer<object>.Default.Compare(typeof(Model_StockSearchBM).GetProperty("Str3").GetValue(a), typeof(Model_StockSearchBM).GetProperty("Str3").GetValue(b)));

                        B_But1.BackgroundColor = Color.LightGray;
                        B_But1.TextColor = Color.Black;
                        B_But2.BackgroundColor = Color.LightGray;
                        B_But2.TextColor = Color.Black;
                        B_But4.BackgroundColor = Color.LightGray;
                        B_But4.TextColor = Color.Black;
                    }
                    else
                    {
                        btn.BackgroundColor = Color.DarkGray;
                        btn.TextColor = Color.Black;
                        Request_Price_tag.DataList.Sort((a, b) => Comparer<object>.Default.Compare(typeof(Model_StockSearchBM).GetProperty("Str3").GetValue(b), typeof(Model_StockSearchBM).GetProperty("Str3").GetValue(a)));

                        B_But1.BackgroundColor = Color.LightGray;
                        B_But1.TextColor = Color.Black;
                        B_But2.BackgroundColor = Color.LightGray;
                        B_But2.TextColor = Color.Black;
                        B_But4.BackgroundColor = Color.LightGray;
                        B_But4.TextColor = Color.Black;
                    }
                    break;
                case "바코드":
                    if (btn.BackgroundColor.Equals(Color.LightGray) || (btn.BackgroundColor.Equals(Color.DarkGray) && btn.TextColor.Equals(Color.Black)))
                    {
                        btn.BackgroundColor = Color.DarkGray;
                        btn.TextColor = Color.White;
                        // Barcodes in Str4 are ordered as text, in the same way as Str1.
                        Request_Price_tag.DataList.Sort((a, b) => Comparer<object>.Default.Compare(typeof(Model_StockSearchBM).GetProperty("Str4").GetValue(a), typeof(Model_StockSearchBM).GetProperty("Str4").GetValue(b)));

                        B_But1.BackgroundColor = Color.LightGray;
                        B_But1.TextColor = Color.Black;
                        B_But2.BackgroundColor = Color.LightGray;
                        B_But2.TextColor = Color.Black;
                        B_But3.BackgroundColor = Color.LightGray;
                        B_But3.TextColor = Color.Black;
                    }
                    else
                    {
                        btn.BackgroundColor = Color.DarkGray;
                        btn.TextColor = Color.Black;
                        Request_Price_tag.DataList.Sort((a, b) => Comparer<object>.Default.Compare(typeof(Model_StockSearchBM).GetProperty("Str4").GetValue(b), typeof(Model_StockSearchBM).GetProperty("Str4").GetValue(a)));

                        B_But1.BackgroundColor = Color.LightGray;
                        B_But1.TextColor = Color.Black;
                        B_But2.BackgroundColor = Color.LightGray;
                        B_But2.TextColor = Color.Black;
                        B_But3.BackgroundColor = Color.LightGray;
                        B_But3.TextColor = Color.Black;
                    }
                    break;
            }
            // List<T>.Sort reorders in place without notifying the view, so ItemsSource is reset
            // to make it redraw. This also runs when the button text matches no case.
            LV_SearchList.ItemsSource = null;
            LV_SearchList.ItemsSource = Request_Price_tag.DataList;
        }
    }
}
