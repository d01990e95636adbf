/*
 * Shows the accounts held by AppProxy in a list view and lets the user add, edit, delete, reorder
 * and sort them and pick a default for each service type. Every command changes the accountList
 * field, sets selectedListIndex when it needs a particular row, and calls SetAccountList.
 * SetAccountList rebuilds all rows from the list, clamps the selection and updates the buttons.
 * Adding, deleting and choosing a default each move the default flag only within one service type.
 * The list is handed back to AppProxy in OnClosed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

using BelnoRa;
using BelnoRa.Define;
using BelnoRa.Util;

using BelnoRaAppModule;

using Talretec.Controls;
using Talretec.Controls.Manager;
using Talretec.Controls.Views;
using Talretec.Controls.Widgets;

namespace BelnoRa.Dlg
{
    public class SNSAccountManagerDlg : Dialog
    {
        #region import function
        /// <summary>
        /// Native call used to turn input to the application frame off while this dialog is open.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool EnableWindow(IntPtr hwnd, bool bEnable);
        #endregion

        #region Dialog initialize
        /// <summary>
        /// As in the edit dialog, the frame becomes the WPF owner and is disabled before the dialog
        /// shows.
        /// </summary>
        public SNSAccountManagerDlg(Engine engine)
            : base(engine, "common_sns_account_manager_dlg.xml")
        {
            System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this.GetNativeImpl() as System.Windows.Window);
            wih.Owner = BelnoRa.App.Instance.FrameHandle;
            EnableWindow(BelnoRa.App.Instance.FrameHandle, false);
        }

        /// <summary>
        /// The list view and the register and delete buttons are kept in fields because the key
        /// handler and the list rebuild use them later; the other buttons only need their handlers.
        /// </summary>
        protected override void OnInitDialog()
        {
            base.OnInitDialog();

            //현재 지정된 계정 리스트
            accountListControl = Find("IDC_AccountList") as ListView;
            if (accountListControl != null)
            {
                accountListControl.SelectionChanged += this.AccountListView_SelectionChanged;
                accountListControl.ItemDbClicked += this.AccountListView_ItemDbClicked;
                accountListControl.HeaderDbClicked += this.AccountListView_HeaderDbClicked;
                accountListControl.KeyDown += this.AccountListView_KeyDown;
            }
            //등록 버튼
            registerAccount = Find("IDC_AddAccount") as Button;
            if (registerAccount != null)
            {
                registerAccount.Commanding += this.RegisterAccount_Commanding;
            }
            //수정 버튼
            Button editAccount = Find("IDC_EditAccount") as Button;
            if (editAccount != null)
            {
                editAccount.Commanding += this.EditAccount_Commanding;
            }
            //삭제 버튼
            deleteAccount = Find("IDC_DeleteAccount") as Button;
            if (deleteAccount != null)
            {
                deleteAccount.Commanding += this.DeleteAccount_Commanding;
            }
            //리스트 업 버튼
            Button listUp = Find("IDC_AccountListUp") as Button;
            if (listUp != null)
            {
                listUp.Commanding += this.ListUp_Commanding;
            }
            //리스트 다운 버튼
            Button listDown = Find("IDC_AccountListDown") as Button;
            if (listDown != null)
            {
                listDown.Commanding += this.ListDown_Commanding;
            }
            //현재 선택된 항목을 대표계정지정 버튼
            Button setDefaultAccount = Find("IDC_SetAccountDefault") as Button;
            if (setDefaultAccount != null)
            {
                setDefaultAccount.Commanding += this.SetDefaultAccount_Commanding;
            }

            // The check images must exist before Init, since SetAccountList puts one of them in
            // each row.
            s_CheckedImage = new Image(Engine, GetCheckImagePath(Engine.PathManager));
            s_CheckNoneImage = new Image(Engine, GetCheckNoneImagePath(Engine.PathManager));

            Init();
        }

        protected override void OnHelp()
        {
            if (Engine.Framework.IsOption("DisableDialogHelp") == false)
            {
                Talretec.Controls.HelpUtil.DoDlgHelp(Engine, Help, BelnoRa.Util.SNSUtil.GetAppName(App.Instance.ParentAppType));
            }
        }

        protected override void OnClosed()
        {
            // The whole list goes back to AppProxy when the dialog closes, with its order and
            // default flags; the commands before that work on accountList.
            App.Instance.AppProxy.SetAccountList(accountList);

            base.OnClosed();
        }

        #endregion

        #region Dialog event
        private void AccountListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetEnableControls();
        }

        private void AccountListView_ItemDbClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            SetAccountDefault();
        }

        private void AccountListView_HeaderDbClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.GridViewColumnHeader header = e.OriginalSource as System.Windows.Controls.GridViewColumnHeader;
            // The filler header right of the last column has no column, and sorts nothing.
            if (header == null || header.Column == null)
            {
                return;
            }
            // Header text is matched against the captions of the first two columns: the first
            // sorts by service type and the second by account name. Each flag holds the last
            // direction, so the next double-click sorts the other way. typeAscending starts true,
            // so the first type sort is descending, while the first name sort is ascending.
            if (header.Column.Header.ToString().CompareTo(accountListControl.Header[0].Caption) == 0)
            {
                if (typeAscending == false)
                {
                    ListSortBySNSTypeAscending();
                }
                else
                {
                    ListSortBySNSTypeDescending();
                }
                typeAscending = !typeAscending;
            }
            else if (header.Column.Header.ToString().CompareTo(accountListControl.Header[1].Caption) == 0)
            {
                if (nameAscending == false)
                {
                    ListSortByNameAscending();
                }
                else
                {
                    ListSortByNameDescending();
                }
                nameAscending = !nameAscending;
            }

            // Any other header only rebuilds the rows. The rebuild selects the row at
            // selectedListIndex, which is a position, so after a sort that row may hold a
            // different account.
            SetAccountList();
        }

        /// <summary>
        /// Insert and Delete act like the register and delete buttons, and only while those buttons
        /// are enabled, so the Delete key does nothing while no row is selected.
        /// </summary>
        private void AccountListView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Insert)
            {
                if (registerAccount.IsEnabled == true)
                {
                    RegisterAccount_Commanding(sender, e);

                    e.Handled = true;//이벤트는 여기에서 처리가 종료되었음을 알림.
                }
            }
            else if (e.Key == System.Windows.Input.Key.Delete)
            {
                if (deleteAccount.IsEnabled == true)
                {
                    DeleteAccount_Commanding(sender, e);

                    e.Handled = true;//이벤트는 여기에서 처리가 종료되었음을 알림.
                }
            }
        }

        private void RegisterAccount_Commanding(object sender, EventArgs e)
        {
            // The cap is tested before the add dialog opens. With 30 accounts, the error message
            // formatted with the cap is shown and nothing is added.
            if (accountList.Count >= s_MaxAccountCount)
            {
                string caption = Engine.StringManager.GetString("IDS_SNSAccountDlg");
                string message = String.Format(Engine.StringManager.GetFormatString("IDS_SNS_ERROR_MAX_ACCOUNT"), s_MaxAccountCount);
                MessageBox.Show(Engine, message, caption, MessageBox.ButtonStyle.OK, MessageBox.IconStyle.Exclamation, null, App.Instance.FrameHandle);
                return;
            }

            // The add dialog opens with no preset service type.
            SNSAccountAddDlg dlg = new SNSAccountAddDlg(Engine, SNSDef.SNSType.None, SNSAccountAddDlg.DialogType.Normal);
            SNSAccountProxy tempAccount;
            if (dlg.ShowDialog() == true)
            {
                tempAccount = dlg.GetAccount();
                // The new account is not in accountList yet, so the name check cannot match it
                // against itself.
                MakeUniqueAccountName(tempAccount);

                // The first account added for a service type becomes that type's default, and
                // later accounts of the type are added as non-default.
                if (HasDefaultAccount((SNSDef.SNSType)tempAccount.SNSType) == false)
                {
                    tempAccount.IsDefault = true;
                }

                accountList.Add(tempAccount);
                SetAccountList();
            }

            // The add dialog is disposed whether or not it returned true.
            dlg.Dispose();
            dlg = null;
        }

        private void EditAccount_Commanding(object sender, EventArgs e)
        {
            // Relies on SetEnableControls disabling Edit when no valid row is selected, because a
            // SelectedIndex of -1 would fail as a list index.
            int selectedIndex = accountListControl.SelectedIndex;

            SNSAccountEditDlg dlg = new SNSAccountEditDlg(Engine, accountList[selectedIndex]);
            if (dlg.ShowDialog() == true)
            {
                // GetAccount returns the same proxy that sits at selectedIndex, already changed by
                // the edit dialog's OnOK.
                SNSAccountProxy editedAccount = dlg.GetAccount();

                // The account is taken out of the list while its name is made unique, so
                // MakeUniqueAccountName does not match the account against itself.
                accountList.RemoveAt(selectedIndex);
                MakeUniqueAccountName(editedAccount);
                accountList.Insert(selectedIndex, editedAccount);

                SetAccountList();
            }

            dlg.Dispose();
            dlg = null;
        }

        private void DeleteAccount_Commanding(object sender, EventArgs e)
        {
            string caption = Engine.StringManager.GetString("IDS_SNSAccountDlg");
            string message = Engine.StringManager.GetString("IDS_SNS_ACCOUNT_DELETE_CONFIRM");
            MessageBox.Result result = MessageBox.Show(Engine, message, caption, MessageBox.ButtonStyle.OKCancel, MessageBox.IconStyle.Exclamation, null, App.Instance.FrameHandle);

            if (result == MessageBox.Result.No || result == MessageBox.Result.Cancel)
            {
                return;
            }

            // With one account left, no selection is read: the list is emptied and
            // selectedListIndex is set to -1. SetAccountList keeps that value because with zero
            // rows neither clamp applies, so every button is turned off.
            if (accountList.Count == 1)//계정이 하나만 남아 있는 경우
            {
                accountList.Clear();
                selectedListIndex = -1;
                SetAccountList();
                return;
            }

            selectedListIndex = accountListControl.SelectedIndex;
            // A deleted default passes to the first other account of the same type in list order.
            // For types [X default, Y, X], deleting row 0 makes row 2 the default. If no other
            // account has that type, the type is left without a default.
            if (accountList[selectedListIndex].IsDefault == true)
            {
                BelnoRa.Define.SNSDef.SNSType snsType = (SNSDef.SNSType)accountList[selectedListIndex].SNSType;
                for (int i = 0; i < accountList.Count; ++i)
                {
                    if (accountList[i].SNSType == (int)snsType)
                    {
                        if (i == selectedListIndex)
                        {
                            continue;
                        }
                        accountList[i].IsDefault = true;
                        break;
                    }
                }
            }
            // Removal comes after the search so the loop's indexes still match the rows. If the
            // last row was deleted, selectedListIndex equals the new row count and SetAccountList
            // moves it back one: deleting row 2 of 3 selects row 1.
            accountList.RemoveAt(selectedListIndex);
            SetAccountList();
        }

        /// <summary>
        /// Moves the selected account one row up by removing and reinserting it, then selects it in
        /// its new place; moving row 2 puts it at row 1. SetEnableControls disables Up on row 0,
        /// where Insert at -1 would throw ArgumentOutOfRangeException.
        /// </summary>
        private void ListUp_Commanding(object sender, EventArgs e)
        {
            int selectedIndex = accountListControl.SelectedIndex;
            SNSAccountProxy account = accountList[selectedIndex];
            accountList.RemoveAt(selectedIndex);
            accountList.Insert(selectedIndex - 1, account);
            selectedListIndex = selectedIndex - 1;
            SetAccountList();
        }

        /// <summary>
        /// Works like ListUp_Commanding in the other direction. Down is disabled on the last row,
        /// where inserting past the end of the shortened list would throw.
        /// </summary>
        private void ListDown_Commanding(object sender, EventArgs e)
        {
            int selectedIndex = accountListControl.SelectedIndex;
            SNSAccountProxy account = accountList[selectedIndex];
            accountList.RemoveAt(selectedIndex);
            accountList.Insert(selectedIndex + 1, account);
            selectedListIndex = selectedIndex + 1;
            SetAccountList();
        }

        private void SetDefaultAccount_Commanding(object sender, EventArgs e)
        {
            SetAccountDefault();
        }
        #endregion

        #region Utility function
        private void Init()
        {
            // Takes the list from AppProxy. OnInitDialog calls this only after the list control
            // and the images are set, because SetAccountList needs both.
            accountList = BelnoRa.App.Instance.AppProxy.GetAccountList();
            SetAccountList();
        }

        private void SetAccountList()
        {
            // Nothing is shown until Init has loaded a list.
            if (accountList == null)
            {
                return;
            }

            if (accountListControl != null || accountList.Count != 0)
            {
                accountListControl.Clear();
            }
            // Each account becomes one row: its service type text with the checked or unchecked
            // image as the first column, then its name. The checked image marks the default.
            foreach (SNSAccountProxy account in accountList)
            {
                Data data;
                if (account.IsDefault)
                {
                    data = new Data(SNSUtil.GetSNSTypeString(Engine.StringManager, (SNSDef.SNSType)account.SNSType), s_CheckedImage, null);
                    accountListControl.AddRow(data, account.AccountName);
                }
                else
                {
                    data = new Data(SNSUtil.GetSNSTypeString(Engine.StringManager, (SNSDef.SNSType)account.SNSType), s_CheckNoneImage, null);
                    accountListControl.AddRow(data, account.AccountName);
                }
            }

            // Selection clamp: when there are rows, a negative index becomes 0, and an index past
            // the end becomes the last row, so 2 with two rows becomes 1. The index is then
            // applied to the view and the buttons are updated.
            if (accountListControl.RowCount > 0 && selectedListIndex < 0)
            {
                selectedListIndex = 0;
            }
            else if (accountListControl.RowCount <= selectedListIndex)
            {
                selectedListIndex = accountListControl.RowCount - 1;
            }

            accountListControl.SelectedIndex = selectedListIndex;

            SetEnableControls();
        }

        private void ListSortBySNSTypeAscending()
        {
            accountList.Sort((SNSAccountProxy a, SNSAccountProxy b) => { return a.SNSType.CompareTo(b.SNSType); });
        }

        private void ListSortBySNSTypeDescending()
        {
            accountList.Sort((SNSAccountProxy a, SNSAccountProxy b) => { return b.SNSType.CompareTo(a.SNSType); });
        }

        private void ListSortByNameAscending()
        {
            accountList.Sort((SNSAccountProxy a, SNSAccountProxy b) => { return a.AccountName.CompareTo(b.AccountName); });
        }

        private void ListSortByNameDescending()
        {
            accountList.Sort((SNSAccountProxy a, SNSAccountProxy b) => { return b.AccountName.CompareTo(a.AccountName); });
        }

        /// <summary>
        /// The buttons are set twice, first by whether there are any rows and then by whether the
        /// selection is a valid row, and the second pass gives the final state. Up is then turned
        /// off on the first row and Down on the last, so with a single selected row only Edit,
        /// Delete and Set Default stay on.
        /// </summary>
        private void SetEnableControls()
        {
            bool firstEnableValue = true;
            if (accountListControl.RowCount == 0)
            {
                firstEnableValue = false;
            }            
            (Find("IDC_EditAccount") as Widget).IsEnabled = firstEnableValue;
            (Find("IDC_DeleteAccount") as Widget).IsEnabled = firstEnableValue;
            (Find("IDC_AccountListUp") as Widget).IsEnabled = firstEnableValue;
            (Find("IDC_AccountListDown") as Widget).IsEnabled = firstEnableValue;
            (Find("IDC_SetAccountDefault") as Widget).IsEnabled = firstEnableValue;

            int selectedIndex = accountListControl.SelectedIndex;
            firstEnableValue = false;
            if (selectedIndex >= 0 && selectedIndex < accountListControl.RowCount)
            {
                firstEnableValue = true;
            }
            (Find("IDC_EditAccount") as Widget).IsEnabled = firstEnableValue;
            (Find("IDC_DeleteAccount") as Widget).IsEnabled = firstEnableValue;
            (Find("IDC_SetAccountDefault") as Widget).IsEnabled = firstEnableValue;
            (Find("IDC_AccountListUp") as Widget).IsEnabled = firstEnableValue;
            (Find("IDC_AccountListDown") as Widget).IsEnabled = firstEnableValue;

            if (selectedIndex == 0)
            {
                (Find("IDC_AccountListUp") as Widget).IsEnabled = false;
            }
            if (selectedIndex == accountListControl.RowCount - 1)
            {
                (Find("IDC_AccountListDown") as Widget).IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns true when any account of the given type is marked default, and false for an
        /// empty list or a type with no accounts.
        /// </summary>
        private bool HasDefaultAccount(SNSDef.SNSType snsType)
        {
            foreach (SNSAccountProxy account in accountList)
            {
                if (account.SNSType != (int)snsType)
                {
                    continue;
                }

                if (account.IsDefault)
                {
                    return true;
                }
            }

            return false;
        }

        private void SetAccountDefault()
        {
            // Storing the selection lets the rebuild keep the same row selected.
            selectedListIndex = accountListControl.SelectedIndex;

            SNSDef.SNSType snsType = (SNSDef.SNSType)accountList[selectedListIndex].SNSType;
            // Only accounts of the selected account's type are touched: the selected one becomes
            // the default and the rest of that type lose the flag, while other types keep theirs.
            foreach (SNSAccountProxy account in accountList)
            {
                if (account.SNSType != (int)snsType)
                {
                    continue;
                }
                else if (account == accountList[selectedListIndex])
                {
                    account.IsDefault = true;
                }
                else
                {
                    account.IsDefault = false;
                }
            }

            SetAccountList();
        }

        /// <summary>
        /// Finds a unique name within the same service type by adding "(n)". For example, if "A"
        /// and "A(1)" exist, a new "A" becomes "A(2)". After each clash the list is searched again
        /// from the start, so a clash with an earlier entry is not missed.
        /// </summary>
        private void MakeUniqueAccountName(SNSAccountProxy account)
        {
            // A null or empty name is first replaced by the default name string, which then goes
            // through the same clash check.
            if (String.IsNullOrEmpty(account.AccountName))
            {
                account.AccountName = Engine.StringManager.GetString("IDS_SNS_DEFAULT_NAME");//이름 후보 정해줌.
            }

            string tempName = account.AccountName;
            int aDup = 1;            
            for (int i = 0; i < accountList.Count; ++i)
            {
                SNSAccountProxy targetAccount = accountList[i];
                // Names clash only within the same service type, so the same name under two types
                // is allowed.
                if (targetAccount.SNSType != account.SNSType)
                {
                    continue;
                }

                if (targetAccount.AccountName.CompareTo(tempName) == 0)
                {                    
                    // The suffix is built from the original name, not from tempName, so suffixes
                    // do not pile up. aDup counts clashes rather than reading existing suffixes:
                    // with "A" and "A(2)" present, a new "A" becomes "A(1)".
                    tempName = String.Format("{0}({1})", account.AccountName, aDup);
                    ++aDup;
                    // Setting i to -1 makes the loop's ++i restart the scan at 0 with the new
                    // candidate.
                    i = -1;
                }
            }
            account.AccountName = tempName; 
        }
        #endregion

        #region Static Variable
        /// <summary>
        /// Upper limit on the number of accounts, checked only when registering.
        /// </summary>
        static int s_MaxAccountCount = 30;

        /// <summary>
        /// Both images come from the skin image folder, joined to the file name with a backslash.
        /// </summary>
        public static string GetCheckImagePath(PathManager pathManager)
        {
            return String.Format(@"{0}\check.png", pathManager.SkinImagePath);
        }

        public static string GetCheckNoneImagePath(PathManager pathManager)
        {
            return String.Format(@"{0}\check_none.png", pathManager.SkinImagePath);
        }
        #endregion

        #region private variable
        /// <summary>
        /// Static, so every instance shares them, and each OnInitDialog replaces them.
        /// </summary>
        static Image s_CheckedImage;
        static Image s_CheckNoneImage;

        ListView accountListControl;
        Button registerAccount;
        Button deleteAccount;

        /// <summary>
        /// Row to select on the next rebuild; commands that need a particular row set it before
        /// calling SetAccountList.
        /// </summary>
        int selectedListIndex = 0;
        /// <summary>
        /// Last sort direction for each column; the header handler sorts the opposite way and then
        /// flips the flag.
        /// </summary>
        bool nameAscending = false;
        bool typeAscending = true;

        /// <summary>
        /// List from AppProxy.GetAccountList that the commands change; it stays null until Init
        /// runs.
        /// </summary>
        List<SNSAccountProxy> accountList;
        #endregion
    }
}
