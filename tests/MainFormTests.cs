/*
 * Checks that a new main window gives page scripts a WebInterop object. The assembly attribute
 * runs all tests one at a time because they share environment variables and registry state.
 */
using System.Windows.Forms;
using glasses;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MainFormTests {

    [Fact]
    public void BrowserHandsPageScriptWebInterop() {
        using (MainForm form = new MainForm()) {
            WebBrowser browser = (WebBrowser)form.Controls.Find("webBrowser1", true)[0];
            Assert.IsType<WebInterop>(browser.ObjectForScripting);
        }
    }
}
