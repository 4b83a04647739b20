/*
 * Tests login storage through WebInterop against the current user's Software\glasses key. Each
 * test reads the stored value back and builds fresh Settings instances to see what startup
 * restores. Dispose logs out and removes betaTester, so each test starts empty.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using glasses;
using Microsoft.Win32;
using Xunit;

public class SettingsTests : IDisposable {

    private WebInterop page = new WebInterop();
    /// <summary>
    /// Each access opens the subkey and creates it when it is absent.
    /// </summary>
    private RegistryKey key => Registry.CurrentUser.CreateSubKey(@"Software\glasses");

    public void Dispose() {
        page.logout();
        key.DeleteValue("betaTester", false);
    }

    [Fact]
    public void SaveUserStoresEncryptedLogin() {
        page.saveUser("bob", "pw");
        // A non-string password is expected to leave the earlier login in place.
        page.saveUser("eve", 5);
        Assert.Equal("bob", Settings.Instance.userCredentials.username);
        Assert.Equal("pw", Settings.Instance.userCredentials.password);
        byte[] stored = (byte[])key.GetValue("credits");
        // The value is encrypted for the current user and holds the name and password joined by
        // §$§.
        Assert.Equal("bob§$§pw", Encoding.UTF8.GetString(ProtectedData.Unprotect(stored, null, DataProtectionScope.CurrentUser)));
    }

    [Fact]
    public void LogoutClearsLoginAndValueTwice() {
        page.saveUser("bob", "pw");
        page.logout();
        page.logout();
        Assert.Null(Settings.Instance.userCredentials);
        Assert.Null(key.GetValue("credits"));
        // The non-public constructor is reached by reflection to stand for a fresh start.
        Settings started = (Settings)Activator.CreateInstance(typeof(Settings), true);
        Assert.Null(started.userCredentials);
        Assert.False(started.betaTester);
    }

    [Fact]
    public void StartRestoresLoginAndBetaTester() {
        // A separator inside the password must survive the round trip.
        page.saveUser("bob", "p§$§w");
        key.SetValue("betaTester", 1, RegistryValueKind.DWord);
        Settings started = (Settings)Activator.CreateInstance(typeof(Settings), true);
        Assert.Equal("bob", started.userCredentials.username);
        Assert.Equal("p§$§w", started.userCredentials.password);
        Assert.True(started.betaTester);
    }
}
