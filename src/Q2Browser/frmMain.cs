/*
 * Loads game definitions from an XML file into the Game menu. Choosing a game asks its master
 * server over UDP for server addresses, sends each server a status request and adds one row per
 * reply. Each row keeps its Q2Query in Tag, and the game's column formats turn it into cells, sort
 * keys and launch command lines. SortBy stores the column in SortColumn before making the form the
 * sorter, and Compare reads it back.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Q2Browser {
    /**
     *  The main window: the games of games.xml and a game's servers.
     */
     public class frmMain : Form, IComparer {
        /// <summary>
        /// Maps one byte to one char both ways, so the 0xFF prefix and the binary address entries
        /// survive conversion between strings and packets.
        /// </summary>
        private static Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
        private ArrayList Games = new ArrayList();
        private GameType CurrentGame;
        private StatusFormat SortColumn;
        private MenuItem mnuGame = new MenuItem("&Game");
        private ListView lvServers = new ListView();

        [STAThread]
        public static void Main() {
            Application.Run(new frmMain("games.xml"));
        }

        public frmMain(string gamesFile) {
            Text = "Q2Browser";
            Menu = new MainMenu(new MenuItem[] { mnuGame });
            lvServers.Dock = DockStyle.Fill;
            lvServers.View = View.Details;
            lvServers.FullRowSelect = true;
            lvServers.ColumnClick += new ColumnClickEventHandler(ColumnClick);
            Controls.Add(lvServers);

            GameType game = null;
            // Elements are applied in document order: master, menu and status go to the last game
            // read, so one that comes before any game element finds game null.
            XmlTextReader reader = new XmlTextReader(gamesFile);
            while (reader.Read()) {
                if (reader.NodeType != XmlNodeType.Element) continue;
                if (reader.Name == "game") {
                    game = new GameType(reader.GetAttribute("name"), this);
                    Games.Add(game);
                    mnuGame.MenuItems.Add(game.Name, new System.EventHandler(GameClick));
                } else if (reader.Name == "master") {
                    game.SetMaster(reader.GetAttribute("host"), reader.GetAttribute("port"));
                } else if (reader.Name == "menu") {
                    game.AddMenuEntry(reader.GetAttribute("name"), reader.GetAttribute("commandLine"));
                } else if (reader.Name == "status") {
                    game.AddStatusEntry(reader.GetAttribute("name"), reader.GetAttribute("value"), reader.GetAttribute("width"),
                        reader.GetAttribute("sortData"), reader.GetAttribute("sortOrder"), reader.GetAttribute("sortType"), reader.GetAttribute("defaultSort"));
                }
            }
            reader.Close();
        }

        private void GameClick(object sender, EventArgs e) {
            CurrentGame = (GameType) Games[((MenuItem) sender).Index];
            Text = "Q2Browser - " + CurrentGame.Name;
            lvServers.ContextMenu = CurrentGame.ContextMenu;
            // Cleared so the previous game's SortColumn plays no part while the new rows are
            // added; SortBy installs the sorter again at the end.
            lvServers.ListViewItemSorter = null;
            lvServers.Clear();
            foreach (StatusFormat column in CurrentGame.Columns) {
                // The width value is a fraction of the list's width: 0.25 on an 800-pixel list
                // gives 200.
                lvServers.Columns.Add(column.ColumnTitle, (int) (column.ColumnWidthPercent * lvServers.Width));
            }

            UdpClient udp = new UdpClient();
            // Any Receive that waits over a second throws SocketException, which ends the listing
            // with whatever replies have arrived.
            udp.Client.ReceiveTimeout = 1000;
            IPEndPoint from = null;
            byte[] servers = null;
            Hashtable queries = new Hashtable();
            int answered = 0;
            try {
                byte[] packet = Latin1.GetBytes("query\n\0");
                udp.Send(packet, packet.Length, CurrentGame.MasterHost, CurrentGame.MasterPort);
                servers = udp.Receive(ref from);
                // After "servers ", 6 bytes a server: address, port. A status: \key\value pairs, then players.
                packet = Latin1.GetBytes("\xFF\xFF\xFF\xFFstatus\n");
                // Starts after the 12-byte header (four 0xFF bytes and "servers ") and stops
                // before a trailing partial entry. Port bytes 0x6C, 0xFD give 108*256+253 = 27901.
                for (int i = 12; i + 6 <= servers.Length; i += 6) {
                    Q2Query query = new Q2Query(new IPEndPoint(new IPAddress(BitConverter.ToUInt32(servers, i)), servers[i + 4] << 8 | servers[i + 5]));
                    // Keyed by endpoint, so each reply is matched to its query by the sender's
                    // address.
                    queries[query.remoteHost] = query;
                    query.BeginTimer();
                    udp.Send(packet, packet.Length, query.remoteHost);
                }
                while (answered < queries.Count) {
                    string[] lines = Latin1.GetString(udp.Receive(ref from)).Split('\n');
                    Q2Query query = (Q2Query) queries[from];
                    // Replies from senders that were not queried, or for a query already done,
                    // don't count toward answered.
                    if (query == null || query.done) continue;
                    query.Done();
                    answered++;
                    string[] info = lines[1].Split('\\');
                    for (int i = 1; i + 1 < info.Length; i += 2) query.statusFields[info[i]] = info[i + 1];
                    // Player lines run from index 2 to the one before last, which skips the empty
                    // piece after the final newline.
                    for (int i = 2; i < lines.Length - 1; i++) query.Players.Add(lines[i]);
                    query.SetPlayerCount(query.Players.Count);
                    string[] cells = new string[CurrentGame.Columns.Count];
                    for (int i = 0; i < cells.Length; i++) cells[i] = query.Format(((StatusFormat) CurrentGame.Columns[i]).ValueFormat);
                    ListViewItem item = new ListViewItem(cells);
                    item.Tag = query;
                    lvServers.Items.Add(item);
                }
            } catch (SocketException) {
                // Only a failure before the master's reply shows a message; a later timeout just
                // means some servers stayed silent.
                if (servers == null) MessageBox.Show("No answer from the master server " + CurrentGame.MasterHost + ":" + CurrentGame.MasterPort, Text);
            }
            udp.Close();
            foreach (StatusFormat column in CurrentGame.Columns) {
                // If several columns are marked default, the last one's order is the one that
                // stays.
                if (column.SortIsDefault) SortBy(column);
            }
        }

        private void ColumnClick(object sender, ColumnClickEventArgs e) {
            SortBy((StatusFormat) CurrentGame.Columns[e.Column]);
        }

        private void SortBy(StatusFormat column) {
            if (column.SortOrder == SortOrder.None) return;
            SortColumn = column;
            lvServers.ListViewItemSorter = this;
            lvServers.Sort();
        }

        public int Compare(object x, object y) {
            // SortString, when set, lets a column sort by a different format than the one it
            // shows.
            string format = SortColumn.SortString != null ? SortColumn.SortString : SortColumn.ValueFormat;
            string a = ((Q2Query) ((ListViewItem) x).Tag).Format(format);
            string b = ((Q2Query) ((ListViewItem) y).Tag).Format(format);
            // With SortByNumber, both keys must parse as int or Parse throws; text comparison
            // ignores case, so "a" < "B" < "c".
            int result = SortColumn.SortByNumber ? int.Parse(a).CompareTo(int.Parse(b)) : String.Compare(a, b, true);
            return SortColumn.SortOrder == SortOrder.Descending ? -result : result;
        }

        public void MenuPopup(object sender, EventArgs e) {
            // Entries are enabled only when a row is selected, since MenuClick reads
            // SelectedItems[0].
            foreach (MenuItem item in ((ContextMenu) sender).MenuItems) item.Enabled = lvServers.SelectedItems.Count > 0;
        }

        public void MenuClick(object sender, EventArgs e) {
            Q2Query query = (Q2Query) lvServers.SelectedItems[0].Tag;
            string[] words = query.Format((string) CurrentGame.CommandLines[((MenuItem) sender).Index]).Split(new char[] { ' ' }, 2);
            Process.Start(words[0], words.Length > 1 ? words[1] : "");
        }
    }
}
