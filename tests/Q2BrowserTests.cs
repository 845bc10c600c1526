/*
 * Drives frmMain against local UDP servers that the static constructor starts once, checking the
 * game menu, the refreshed rows, column sorting and the command launched from the context menu.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Q2Browser;
using Xunit;

// Start, browse, sort and launch, with stubs/Q2Servers on 27900.
public class Q2BrowserTests {
    const string ServerA = "a m3 2/8 127.0.0.1:27901", ServerB = "B m1 10/16 127.0.0.1:27902", ServerC = "c m2 1/4 127.0.0.1:27903";

    static Q2BrowserTests() {
        // Server i listens on 27900+i, and "|" becomes a newline, so the text after the first "|"
        // is player lines: 2 for a, 10 for B and 1 for c, hence 2/8, 10/16 and 1/4.
        Q2Servers.Start(new string[] { "27900", @"\hostname\a\mapname\m3\maxclients\8|x|y",
            @"\hostname\B\mapname\m1\maxclients\16|x|x|x|x|x|x|x|x|x|x", @"\hostname\c\mapname\m2\maxclients\4|x" });
    }

    static ListView Browse() {
        frmMain form = new frmMain("games.xml");
        form.Show();
        // GameClick runs the whole query synchronously, so the rows already exist when Browse
        // returns.
        form.Menu.MenuItems[0].MenuItems[0].PerformClick();
        return (ListView) form.Controls[0];
    }

    static void Raise(object control, string method, EventArgs e) {
        // Invokes a protected On... method by reflection, so the control raises its event and any
        // attached handlers run.
        control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
    }

    static string[] Rows(ListView list) {
        string[] rows = new string[list.Items.Count];
        // Each row is placed by its Index, so the array follows the display order.
        foreach (ListViewItem item in list.Items) rows[item.Index] = item.Text + " " + item.SubItems[1].Text + " " + item.SubItems[2].Text + " " + ((Q2Query) item.Tag).remoteHost;
        return rows;
    }

    [Fact]
    public void StartListsGamesAndRefusesNoWidth() {
        Assert.Equal("Quake 2", new frmMain("games.xml").Menu.MenuItems[0].MenuItems[0].Text);
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "<game name='Q'><status name='S' value='V' /></game>");
        Assert.Equal("Width", Assert.Throws<ArgumentNullException>(() => new frmMain(file)).ParamName);
    }

    [Fact]
    public void BrowseListsServersAfterRefresh() {
        ListView list = Browse();
        // A second click queries again, and only three rows are expected, so the earlier rows must
        // be gone.
        list.FindForm().Menu.MenuItems[0].MenuItems[0].PerformClick();
        string[] rows = Rows(list);
        // Arrival order isn't fixed, so the rows are sorted ordinally first, where "B" precedes
        // "a".
        Array.Sort(rows, StringComparer.Ordinal);
        Assert.Equal(new string[] { ServerB, ServerA, ServerC }, rows);
    }

    [Fact]
    public void SortOrdersByColumn() {
        ListView list = Browse();
        Raise(list, "OnColumnClick", new ColumnClickEventArgs(2));
        // After column 2 the player counts run 10, 2, 1, highest first.
        Assert.Equal(new string[] { ServerB, ServerA, ServerC }, Rows(list));
        Raise(list, "OnColumnClick", new ColumnClickEventArgs(0));
        Raise(list, "OnColumnClick", new ColumnClickEventArgs(1));
        // A, B, C is column 0's case-insensitive name order rather than the map order (m1, m2,
        // m3), so the click on column 1 must leave it unchanged.
        Assert.Equal(new string[] { ServerA, ServerB, ServerC }, Rows(list));
    }

    [Fact]
    public void LaunchConnectsToSelectedServer() {
        ListView list = Browse();
        MenuItem connect = list.ContextMenu.MenuItems[0];
        Raise(list.ContextMenu, "OnPopup", EventArgs.Empty);
        Assert.False(connect.Enabled);
        list.Items[0].Selected = true;
        Raise(list.ContextMenu, "OnPopup", EventArgs.Empty);
        Assert.True(connect.Enabled);
        File.Delete("quake2.log");
        connect.PerformClick();
        Thread.Sleep(1000);
        // Waits a second before reading quake2.log, which the test expects to hold the launched
        // command line.
        Assert.Equal("quake2 +connect " + ((Q2Query) list.Items[0].Tag).remoteHost + "\n", File.ReadAllText("quake2.log"));
    }
}
