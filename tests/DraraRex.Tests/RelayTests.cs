using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DraraRex.Tests
{
    /// <summary>The jobs that go through the relay stand-in, with MainForm as Program creates it.</summary>
    public class RelayTests : IClassFixture<RelayFixture>
    {
        private const string ConsentCaption = "Solicitud de Soporte Remoto - Raltenix RemoteDesk";
        private const string PinStatus = "Sesión lista con PIN: ";

        [Fact]
        public void FallsBackToTheLocalRelayAndShowsItsPinInThreeGroups()
        {
            MainForm form = Ui.OpenMainForm();
            try
            {
                string pin = WaitForPin(form);
                Ui.Do(() =>
                {
                    Assert.Matches(@"^\d{3}-\d{3}-\d{3}$", pin);
                    Assert.Equal(pin.Replace("-", "  "), Ui.Field<Label>(form, "lblHostPin").Text);
                    Assert.Equal(Color.FromArgb(34, 197, 94), Ui.Find<StatusBadge>(form, "Relay Conectado • 18ms").DotColor);
                });
            }
            finally
            {
                Shut(form);
            }
        }

        [Fact]
        public void RefusedHostSendsFramesOnlyBetweenStartAndStop()
        {
            MainForm host = Ui.OpenMainForm();
            RelayPeer technician = new RelayPeer();
            try
            {
                string pin = WaitForPin(host);
                technician.Send("{\"type\":\"join-session\",\"pin\":\"" + pin + "\",\"role\":\"client\"}");
                Assert.NotNull(technician.Receive("session-joined"));
                Ui.Answer(Ui.WaitForWindow(ConsentCaption), DialogResult.No);
                Ui.WaitFor(() => Ui.Field<Label>(host, "lblHostStatus").Text == "Sesión rechazada por el usuario.", "the refusal");
                Assert.Null(technician.Receive("screen-frame", 1000));

                Ui.Click(host, "▶ Iniciar Transmisión de Pantalla");
                byte[] jpeg = Convert.FromBase64String(technician.Receive("screen-frame").Split('"')[7]);
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
                Ui.Do(() => Assert.Equal(Color.FromArgb(220, 38, 38), Ui.Find<ModernButton>(host, "⏹ Detener Transmisión").NormalColor));
                int once = CountFrames(technician);
                Ui.Do(() =>
                {
                    Ui.Find<Button>(host, "⏹ Detener Transmisión").PerformClick();
                    Ui.Find<Button>(host, "▶ Iniciar Transmisión de Pantalla").PerformClick();
                });
                Assert.True(CountFrames(technician) < once * 3 / 2, "a quick stop and start leaves two capture loops sending");

                Ui.Click(host, "⏹ Detener Transmisión");
                Ui.WaitFor(() => Ui.Find<Button>(host, "▶ Iniciar Transmisión de Pantalla") != null, "the start button again");
                int late = 0;
                while (technician.Receive("screen-frame", 1000) != null) Assert.True(++late < 50, "frames go on after the stop");
            }
            finally
            {
                technician.Dispose();
                Shut(host);
            }
        }

        [Fact]
        public void TechnicianJoinsByPinAndAfterConsentSeesTheHostsScreen()
        {
            MainForm host = Ui.OpenMainForm();
            MainForm technician = Ui.OpenMainForm();
            try
            {
                string pin = WaitForPin(host);
                WaitForPin(technician);
                Ui.Do(() => Ui.Field<TextBox>(technician, "txtRemotePin").Text = pin);
                Ui.Click(technician, "⚡ Conectar");
                Form consent = Ui.WaitForWindow(ConsentCaption);
                PictureBox picture = Ui.Do(() => Ui.Find<PictureBox>(Ui.WaitForViewer()));
                Ui.Answer(consent, DialogResult.Yes);

                Ui.WaitFor(() => picture.Image != null, "a frame in the viewer");
                Image first = Ui.Do(() => picture.Image);
                Ui.WaitFor(() => picture.Image != first, "the next frame");
            }
            finally
            {
                Shut(technician);
                Shut(host);
            }
        }

        [Fact]
        public void ViewerShowsFramesAndSendsClicksOnlyAfterTheFirst()
        {
            MainForm technician = Ui.OpenMainForm();
            RelayPeer host = new RelayPeer();
            try
            {
                host.Send("{\"type\":\"create-session\",\"role\":\"host\"}");
                string pin = host.Receive("session-created").Split('"')[7];
                WaitForPin(technician);
                Ui.Do(() => Ui.Field<TextBox>(technician, "txtRemotePin").Text = pin);
                Ui.Click(technician, "⚡ Conectar");
                Assert.NotNull(host.Receive("technician-connected"));
                RemoteViewerForm viewer = Ui.WaitForViewer();
                PictureBox picture = Ui.Do(() => Ui.Find<PictureBox>(viewer));
                Ui.Do(() => Assert.Equal(Ui.Find<Label>(viewer, "SESIÓN REMOTA EN VIVO").Parent.Bottom, picture.Top));

                Press(picture, MouseButtons.Left, 10, 10);
                host.Send("{\"type\":\"screen-frame\",\"data\":\"" + Jpeg(40, 30) + "\"}");
                Ui.WaitFor(() => picture.Image != null && picture.Image.Width == 40, "the frame");
                Press(picture, MouseButtons.Right, Ui.Do(() => picture.Width) - 1, 0);
                Assert.Equal("{\"type\":\"mouse-event\",\"x\":999,\"y\":0,\"action\":\"rightclick\"}", host.Receive("mouse-event"));

                Ui.Click(viewer, "✕ Desconectar");
                Ui.WaitFor(() => viewer.IsDisposed, "the viewer to close");
            }
            finally
            {
                host.Dispose();
                Shut(technician);
            }
        }

        [Fact]
        public void TechniciansClickMovesAndPressesTheHostsPointerOnlyWhileControlIsAllowed()
        {
            MainForm host = Ui.OpenMainForm();
            RelayPeer technician = new RelayPeer();
            try
            {
                technician.Send("{\"type\":\"join-session\",\"pin\":\"" + WaitForPin(host) + "\",\"role\":\"client\"}");
                Ui.Answer(Ui.WaitForWindow(ConsentCaption), DialogResult.Yes);
                Ui.WaitFor(() => Ui.Find<Button>(host, "⏹ Detener Transmisión") != null, "the sharing");

                Rectangle screen = Ui.Do(() => Screen.PrimaryScreen.Bounds);
                Point copy = Ui.Do(() =>
                {
                    Button button = Ui.Find<Button>(host, "Copiar");
                    return button.PointToScreen(new Point(button.Width / 2, button.Height / 2));
                });
                int x = copy.X * 1000 / screen.Width, y = copy.Y * 1000 / screen.Height;
                Point scaled = new Point(x * screen.Width / 1000, y * screen.Height / 1000);
                technician.Send("{\"type\":\"mouse-event\",\"x\":" + x + ",\"y\":" + y + ",\"action\":\"click\"}");
                Ui.WaitFor(() => Cursor.Position == scaled, "the pointer on the Copiar button");
                Ui.WaitFor(() => Ui.Find<Button>(host, "¡Copiado!") != null, "the click");

                Ui.Do(() => Ui.Field<CheckBox>(host, "chkAllowControl").Checked = false);
                technician.Send("{\"type\":\"mouse-event\",\"x\":0,\"y\":0,\"action\":\"click\"}");
                System.Threading.Thread.Sleep(1000);
                Assert.Equal(scaled, Ui.Do(() => Cursor.Position));
            }
            finally
            {
                technician.Dispose();
                Shut(host);
            }
        }

        [Fact]
        public void DeviceCardConnectPutsItsPinInThePinBoxAndJoins()
        {
            MainForm technician = Ui.OpenMainForm();
            try
            {
                WaitForPin(technician);
                Ui.Click(technician, "Conectar");
                Ui.WaitFor(() => Ui.Field<Label>(technician, "lblClientStatus").Text == "Conectando al equipo con PIN 904-218-551...", "the join");
                Ui.Do(() => Assert.Equal("904-218-551", Ui.Field<TextBox>(technician, "txtRemotePin").Text));
            }
            finally
            {
                Shut(technician);
            }
        }

        [Fact]
        public void ServerDialogReconnectsForANewPinAndAUrlWhereNothingListensDisconnects()
        {
            MainForm form = Ui.OpenMainForm();
            try
            {
                string first = WaitForPin(form);
                Reconnect(form, "ws://localhost:3020/ws");
                Assert.NotEqual(first, WaitForPin(form));

                Reconnect(form, "ws://localhost:1/ws");
                Ui.WaitFor(() => Ui.Find<StatusBadge>(form, "Desconectado") != null, "Desconectado");
                Ui.Do(() => Assert.Equal("Error conectando al servidor de señalización.", Ui.Field<Label>(form, "lblHostStatus").Text));
                Ui.Click(form, "⚡ Conectar");
                Ui.WaitFor(() => Ui.Field<Label>(form, "lblClientStatus").Text == "Error: Sin conexión al servidor.", "the error");
            }
            finally
            {
                Shut(form);
            }
        }

        private static string WaitForPin(MainForm form)
        {
            Label status = Ui.Do(() => Ui.Field<Label>(form, "lblHostStatus"));
            Ui.WaitFor(() => status.Text.StartsWith(PinStatus), "a PIN from the relay");
            return Ui.Do(() => status.Text.Substring(PinStatus.Length, 11));
        }

        private static int CountFrames(RelayPeer technician)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            int frames = 0;
            while (watch.ElapsedMilliseconds < 2000) if (technician.Receive("screen-frame", 500) != null) frames++;
            return frames;
        }

        private static void Reconnect(MainForm form, string url)
        {
            Ui.Click(form, "Servidor");
            Form dialog = Ui.WaitForWindow("Configuración de Red & Señalización (WebRTC / Coturn)");
            Ui.Do(() =>
            {
                Ui.Find<TextBox>(dialog).Text = url;
                Ui.Find<Button>(dialog, "Guardar y Reconectar").PerformClick();
            });
        }

        private static void Press(PictureBox picture, MouseButtons button, int x, int y)
        {
            MethodInfo onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
            Ui.Do(() => onMouseDown.Invoke(picture, new object[] { new MouseEventArgs(button, 1, x, y, 0) }));
        }

        private static string Jpeg(int width, int height)
        {
            using (Bitmap bmp = new Bitmap(width, height))
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Jpeg);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>Stops a sharing host's frames and closes the window and any viewer.</summary>
        private static void Shut(MainForm form)
        {
            Ui.Do(() =>
            {
                Button stop = Ui.Find<Button>(form, "⏹ Detener Transmisión");
                if (stop != null) stop.PerformClick();
                foreach (RemoteViewerForm viewer in Application.OpenForms.OfType<RemoteViewerForm>().ToList()) viewer.Close();
                form.Close();
            });
        }
    }
}
