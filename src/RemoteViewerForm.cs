using System;
using System.Windows.Forms;
using System.Drawing;
using System.Net.WebSockets;
using System.Threading;
using System.Text;

namespace DraraRex
{
    /// <summary>
    /// Shows incoming frames and forwards mouse clicks on the picture over the websocket as
    /// normalized 0–1000 coordinates.
    /// </summary>
    public class RemoteViewerForm : Form
    {
        private ClientWebSocket ws;
        private PictureBox pbScreen;
        private Label lblStats;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);

        public RemoteViewerForm(ClientWebSocket webSocket)
        {
            this.ws = webSocket;
            this.Text = "🍊 Visor de Escritorio Remoto - Raltenix RemoteDesk (rdk.remotedesk.example)";
            this.Size = new Size(1280, 760);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(19, 23, 18);
            this.DoubleBuffered = true;

            // Toolbar
            Panel pTop = new Panel { Dock = DockStyle.Top, Height = 44, BackColor = Color.FromArgb(28, 34, 26) };
            Label lblTitle = new Label { Text = "SESIÓN REMOTA EN VIVO", Font = new Font("Segoe UI", 9, FontStyle.Bold), ForeColor = Color.FromArgb(248, 181, 0), Location = new Point(14, 12), AutoSize = true };
            lblStats = new Label { Text = "● 1080p | 25 FPS | WebRTC VP9 Relay", Font = new Font("Segoe UI", 8.25f), ForeColor = Color.FromArgb(142, 156, 138), Location = new Point(180, 14), AutoSize = true };
            
            ModernButton btnCtrlAltDel = new ModernButton {
                Text = "Ctrl+Alt+Del",
                Location = new Point(880, 7),
                Size = new Size(95, 28),
                CornerRadius = 6,
                NormalColor = Color.FromArgb(36, 44, 33),
                NormalTextColor = Color.White,
                ParentBgColor = Color.FromArgb(28, 34, 26),
                Font = new Font("Segoe UI", 8f, FontStyle.Bold)
            };

            ModernButton btnDisconnect = new ModernButton {
                Text = "✕ Desconectar",
                Location = new Point(990, 7),
                Size = new Size(110, 28),
                CornerRadius = 6,
                NormalColor = Color.FromArgb(220, 38, 38),
                NormalTextColor = Color.White,
                ParentBgColor = Color.FromArgb(28, 34, 26),
                Font = new Font("Segoe UI", 8f, FontStyle.Bold)
            };
            btnDisconnect.Click += (s, e) => { this.Close(); };

            pTop.Controls.Add(lblTitle);
            pTop.Controls.Add(lblStats);
            pTop.Controls.Add(btnCtrlAltDel);
            pTop.Controls.Add(btnDisconnect);
            this.Controls.Add(pTop);

            // Display Panel
            pbScreen = new PictureBox {
                Dock = DockStyle.Fill,
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.Black,
                Cursor = Cursors.Cross
            };
            pbScreen.MouseDown += async (s, e) => {
                // No click is sent until the first frame has arrived.
                if (pbScreen.Image == null) return;
                // Note: Coordinates scaling depends on SizeMode Zoom bounds calculation
                // For simplicity, normalize click relative to picturebox size
                int rx = (e.X * 1000) / pbScreen.Width;
                // Example: on an 800×600 control, a click at (400,150) becomes (500,250). Integer
                // division truncates, so clicks inside the control give 0–999. The values are
                // relative to the whole control, including any letterbox bars left by Zoom.
                int ry = (e.Y * 1000) / pbScreen.Height;

                // Every button other than right, including middle, is sent as a plain click.
                string action = e.Button == MouseButtons.Right ? "rightclick" : "click";
                // Only integers and fixed strings go into the JSON, so no escaping is needed.
                string json = "{\"type\":\"mouse-event\",\"x\":" + rx + ",\"y\":" + ry + ",\"action\":\"" + action + "\"}";
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                // Clicks made while the socket is not open are dropped, not queued.
                if (ws != null && ws.State == WebSocketState.Open)
                {
                    // A quick second click waits for the first one's send, as the socket takes one at a time.
                    await sendLock.WaitAsync();
                    try
                    {
                        await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                    finally
                    {
                        sendLock.Release();
                    }
                }
            };
            this.Controls.Add(pbScreen);
            // Sending the toolbar to the back makes it dock first, so the filled picture box
            // takes only the space below it.
            pTop.SendToBack();
        }

        /// <summary>
        /// This sets a control property, so callers on other threads must marshal through Invoke.
        /// Bad base64 or image data leaves the previous frame on screen.
        /// </summary>
        public void UpdateFrame(string base64)
        {
            try
            {
                byte[] bytes = Convert.FromBase64String(base64);
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes))
                {
                    Image newImg = Image.FromStream(ms);
                    Image prevImg = pbScreen.Image;
                    // Image.FromStream needs its stream kept open for the image's lifetime. The
                    // clone is independent, so the decoded image can be disposed now and the stream
                    // when the using block ends.
                    pbScreen.Image = (Image)newImg.Clone();
                    newImg.Dispose();
                    // The old frame is disposed only after the swap, so the picture box never
                    // paints a disposed image.
                    if (prevImg != null) prevImg.Dispose();
                }
            }
            catch {}
        }
    }
}
