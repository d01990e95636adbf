/*
 * Tests how SNSEngineProxy keeps its list of accounts in an XML file. xUnit builds a new instance
 * for each test, so each test points the engine at accounts.xml inside its own GUID-named
 * temporary folder and never sees another test's file. Dispose removes that folder afterwards. The
 * tests cover a missing file, a save and load of every field, and how SetAccount replaces or
 * appends an entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelnoRaAppModule;
using Xunit;

namespace BelnoRa.Tests
{
    public class AccountStoreTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "belnora-" + Guid.NewGuid().ToString("N"));
        private readonly SNSEngineProxy engine;

        public AccountStoreTests()
        {
            engine = new SNSEngineProxy(new SNSFramework { AccountFilePath = Path.Combine(folder, "accounts.xml") });
        }

        public void Dispose()
        {
            // A test that only reads may never have made the folder, so it is checked before the
            // recursive delete.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private static SNSAccountProxy Account(int snsType, string name, bool isDefault = false)
        {
            // Each password carries the name, so a loaded entry can be matched to the account it
            // came from.
            return new SNSAccountProxy { SNSType = snsType, AccountName = name, IsDefault = isDefault, AccountPassword = "pw-" + name };
        }

        [Fact]
        public void NoFileGivesAnEmptyList()
        {
            Assert.Empty(engine.GetAccountList());
        }

        [Fact]
        public void SavedListComesBackInOrderWithItsFields()
        {
            SNSAccountProxy twitter = Account(1, "alice", true);
            twitter.TokenKey = "key";
            twitter.TokenSecret = "secret";
            twitter.AutoLogin = true;
            twitter.NetfficeId = "nid";
            twitter.NetfficePw = "npw";
            SNSAccountProxy facebook = Account(2, "bob");
            facebook.AccessToken = "token";
            engine.SetAccountList(new List<SNSAccountProxy> { twitter, facebook });

            List<SNSAccountProxy> list = engine.GetAccountList();

            Assert.Equal(new[] { "alice", "bob" }, list.ConvertAll(a => a.AccountName));
            Assert.Equal(1, list[0].SNSType);
            Assert.True(list[0].IsDefault);
            Assert.True(list[0].AutoLogin);
            Assert.Equal("pw-alice", list[0].AccountPassword);
            Assert.Equal("key", list[0].TokenKey);
            Assert.Equal("secret", list[0].TokenSecret);
            Assert.Equal("nid", list[0].NetfficeId);
            Assert.Equal("npw", list[0].NetfficePw);
            Assert.Equal("token", list[1].AccessToken);
            Assert.False(list[1].IsDefault);
            // PinNumber was never set on either account, yet it is expected to load as an empty
            // string rather than null.
            Assert.Equal(string.Empty, list[1].PinNumber);
        }

        [Fact]
        public void SetAccountReplacesTheSameTypeAndNameElseAppends()
        {
            engine.SetAccountList(new List<SNSAccountProxy> { Account(1, "alice"), Account(2, "alice") });

            SNSAccountProxy changed = Account(2, "alice");
            changed.AccessToken = "new";
            engine.SetAccount(changed);
            engine.SetAccount(Account(1, "carol"));

            List<SNSAccountProxy> list = engine.GetAccountList();
            Assert.Equal(3, list.Count);
            // Accounts match on type and name together. The entry (2, alice) is replaced in place
            // at index 1, and (1, alice) at index 0 keeps its empty token. The entry (1, carol)
            // matches nothing and lands at the end, making 3.
            Assert.Equal(string.Empty, list[0].AccessToken);
            Assert.Equal("new", list[1].AccessToken);
            Assert.Equal("carol", list[2].AccountName);
        }
    }
}
