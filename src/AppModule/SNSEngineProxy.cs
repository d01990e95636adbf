namespace BelnoRaAppModule
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// The SNS engine: the account store, and the calls to Twitter, Facebook, Netffice and the URL
    /// shortener at the addresses that SNSFramework names.
    /// </summary>
    public partial class SNSEngineProxy
    {
        private readonly SNSFramework framework;

        public SNSEngineProxy(SNSFramework framework)
        {
            this.framework = framework;
        }

        #region Accounts
        /// <summary>
        /// The stored accounts in their order; an empty list when nothing is stored.
        /// </summary>
        public List<SNSAccountProxy> GetAccountList()
        {
            if (!File.Exists(framework.AccountFilePath))
                return new List<SNSAccountProxy>();

            using (FileStream stream = File.OpenRead(framework.AccountFilePath))
            {
                return (List<SNSAccountProxy>)new XmlSerializer(typeof(List<SNSAccountProxy>)).Deserialize(stream);
            }
        }

        public void SetAccountList(List<SNSAccountProxy> accountList)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(framework.AccountFilePath)));
            using (FileStream stream = File.Create(framework.AccountFilePath))
            {
                new XmlSerializer(typeof(List<SNSAccountProxy>)).Serialize(stream, accountList);
            }
        }

        /// <summary>
        /// Replaces the stored account of the same network and name, or adds it at the end.
        /// </summary>
        public void SetAccount(SNSAccountProxy account)
        {
            List<SNSAccountProxy> accountList = GetAccountList();
            int index = accountList.FindIndex(stored => stored.SNSType == account.SNSType && stored.AccountName == account.AccountName);
            if (index >= 0)
                accountList[index] = account;
            else
                accountList.Add(account);

            SetAccountList(accountList);
        }
        #endregion
    }
}
