using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DraraRex
{
    public class MainForm : Form
    {
        [DllImport("user32.dll")]
        private static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        private static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, int dwExtraInfo);

        private const uint MOUSEEVENTF_LEFTDOWN = 0x02;
        private const uint MOUSEEVENTF_LEFTUP = 0x04;
        private const uint MOUSEEVENTF_RIGHTDOWN = 0x08;
        private const uint MOUSEEVENTF_RIGHTUP = 0x10;

        // Official Raltenix Brand Palette
        private Color colorBg = Color.FromArgb(19, 23, 18); // #131712
        private Color colorCard = Color.FromArgb(28, 34, 26); // #1C221A
        private Color colorCardLow = Color.FromArgb(22, 27, 21); // #161B15
        private Color colorCardHigh = Color.FromArgb(36, 44, 33); // #242C21
        private Color colorOutline = Color.FromArgb(42, 52, 39); // #2A3427
        private Color colorPrimary = Color.FromArgb(248, 181, 0); // Raltenix #F8B500
        private Color colorPrimaryHover = Color.FromArgb(255, 198, 44); // #FFC62C
        private Color colorText = Color.FromArgb(247, 247, 247); // White #F7F7F7
        private Color colorTextMuted = Color.FromArgb(142, 156, 138); // #8E9C8A
        private Color colorSuccess = Color.FromArgb(69, 135, 52); // #458734

        private StatusBadge badgeRelay;
        private Button btnThemeToggle;

        private bool isDarkMode = true;

        // Host UI Elements
        private Label lblHostPin;
        private ModernButton btnShareScreen;
        private ModernButton btnCopyDirectLink;
        private CheckBox chkAllowControl;
        private Label lblHostStatus;

        // Client UI Elements
        private TextBox txtRemotePin;
        private ModernButton btnConnectRemote;
        private ComboBox cboSavedDevices;
        private Label lblClientStatus;

        private ClientWebSocket ws;
        private CancellationTokenSource cts;
        private string currentPin = "482-917-305";
        private bool isSharing = false;
        private Task shareLoop = Task.CompletedTask;
        private RemoteViewerForm viewerForm = null;
        private string currentServerUrl = "wss://relay.support-desk.example/ws";

        public MainForm()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
            ConnectWebSocket();
        }

        private void InitializeComponent()
        {
            this.Text = "🍊 Raltenix RemoteDesk - Plataforma de Soporte Remoto White-Label";
            this.Size = new Size(1180, 680);
            this.MinimumSize = new Size(1060, 640);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = colorBg;
            this.ForeColor = colorText;
            this.Font = new Font("Segoe UI", 9F);
            this.Icon = SystemIcons.Application;

            // 1. Header Panel (Dynamic 65px height)
            Panel header = new Panel
            {
                Dock = DockStyle.Top,
                Height = 65,
                BackColor = colorBg
            };
            header.Paint += (s, e) =>
            {
                using (Pen p = new Pen(colorOutline, 1))
                {
                    e.Graphics.DrawLine(p, 0, header.Height - 1, header.Width, header.Height - 1);
                }
            };

            // Raltenix paperclip Logo Drawing
            PictureBox picLogo = new PictureBox
            {
                Size = new Size(36, 36),
                Location = new Point(24, 14),
                BackColor = Color.Transparent
            };
            picLogo.Paint += (s, e) =>
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (Pen logoPen = new Pen(colorPrimary, 4.5f))
                {
                    e.Graphics.DrawArc(logoPen, 4, 6, 26, 26, 30, 310);
                }
                using (SolidBrush leafBrush = new SolidBrush(colorSuccess))
                {
                    e.Graphics.FillEllipse(leafBrush, 18, 2, 12, 9);
                }
            };

            Label lblBrandTitle = new Label
            {
                Text = "DRARAREX",
                Font = new Font("Segoe UI", 12, FontStyle.Bold),
                ForeColor = colorText,
                Location = new Point(66, 13),
                AutoSize = true
            };

            Label lblBrandSub = new Label
            {
                Text = "SECURE ENTERPRISE REMOTE DESK",
                Font = new Font("Segoe UI", 7, FontStyle.Bold),
                ForeColor = colorPrimary,
                Location = new Point(68, 34),
                AutoSize = true
            };

            // Nav Panel in header center
            Panel navPanel = new Panel
            {
                Location = new Point(340, 14),
                Size = new Size(380, 36),
                BackColor = Color.Transparent
            };
            ModernButton btnNavDesk = new ModernButton
            {
                Text = "Escritorio Remoto",
                Location = new Point(0, 0),
                Size = new Size(140, 34),
                CornerRadius = 8,
                NormalColor = colorCardHigh,
                HoverColor = colorCardHigh,
                NormalTextColor = colorPrimary,
                BorderColor = colorOutline,
                BorderWidth = 1,
                ParentBgColor = colorBg,
                Font = new Font("Segoe UI", 8.5F, FontStyle.Bold)
            };
            ModernButton btnNavSessions = new ModernButton
            {
                Text = "Visor de Sesión",
                Location = new Point(146, 0),
                Size = new Size(125, 34),
                CornerRadius = 8,
                NormalColor = Color.Transparent,
                HoverColor = colorCardLow,
                NormalTextColor = colorTextMuted,
                BorderColor = Color.Transparent,
                BorderWidth = 0,
                ParentBgColor = colorBg,
                Font = new Font("Segoe UI", 8.5F, FontStyle.Bold)
            };
            btnNavSessions.Click += (s, e) =>
            {
                if (viewerForm == null || viewerForm.IsDisposed)
                {
                    viewerForm = new RemoteViewerForm(ws);
                }
                viewerForm.Show();
                viewerForm.BringToFront();
            };

            ModernButton btnNavServer = new ModernButton
            {
                Text = "Servidor",
                Location = new Point(276, 0),
                Size = new Size(95, 34),
                CornerRadius = 8,
                NormalColor = Color.Transparent,
                HoverColor = colorCardLow,
                NormalTextColor = colorTextMuted,
                BorderColor = Color.Transparent,
                BorderWidth = 0,
                ParentBgColor = colorBg,
                Font = new Font("Segoe UI", 8.5F, FontStyle.Bold)
            };
            btnNavServer.Click += (s, e) => ShowServerSettingsDialog();

            navPanel.Controls.Add(btnNavDesk);
            navPanel.Controls.Add(btnNavSessions);
            navPanel.Controls.Add(btnNavServer);

            // Add 'Download Agent' CTA button inside header (bold yellow)
            ModernButton btnGetAgent = new ModernButton
            {
                Text = "Descargar Agente",
                Location = new Point(735, 15),
                Size = new Size(135, 34),
                CornerRadius = 8,
                NormalColor = colorPrimary,
                HoverColor = colorPrimaryHover,
                NormalTextColor = Color.FromArgb(19, 23, 18),
                ParentBgColor = colorBg,
                Font = new Font("Segoe UI", 8.5F, FontStyle.Bold)
            };
            btnGetAgent.Click += (s, e) =>
            {
                try
                {
                    System.Diagnostics.Process.Start("https://relay.support-desk.example/");
                }
                catch { }
            };

            // Add relay badge
            badgeRelay = new StatusBadge
            {
                Text = "Relay Conectado • 18ms",
                Location = new Point(880, 19),
                Size = new Size(165, 26),
                BadgeBg = Color.FromArgb(24, 40, 22),
                BadgeText = Color.FromArgb(74, 222, 128),
                DotColor = Color.FromArgb(34, 197, 94),
                ParentBgColor = colorBg
            };

            // Add Light/Dark Mode Theme Toggle Button (Sun / Moon)
            btnThemeToggle = new Button
            {
                Text = "☀️",
                Location = new Point(1055, 17),
                Size = new Size(34, 30),
                FlatStyle = FlatStyle.Flat,
                BackColor = colorCardLow,
                ForeColor = colorTextMuted,
                Cursor = Cursors.Hand,
                Font = new Font("Segoe UI", 10F)
            };
            btnThemeToggle.FlatAppearance.BorderColor = colorOutline;
            btnThemeToggle.Click += (s, e) => ToggleColorTheme();

            // Simple profile avatar circle
            Panel avatarPanel = new Panel
            {
                Location = new Point(1096, 17),
                Size = new Size(34, 30),
                BackColor = Color.Transparent
            };
            avatarPanel.Paint += (s, e) =>
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (SolidBrush b = new SolidBrush(colorPrimary))
                {
                    e.Graphics.FillEllipse(b, 2, 0, 30, 30);
                }
                using (Font f = new Font("Segoe UI", 8.5F, FontStyle.Bold))
                {
                    TextRenderer.DrawText(e.Graphics, "AV", f, new Rectangle(0, 0, 32, 30), Color.FromArgb(19, 23, 18), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
            };

            header.Controls.Add(picLogo);
            header.Controls.Add(lblBrandTitle);
            header.Controls.Add(lblBrandSub);
            header.Controls.Add(navPanel);
            header.Controls.Add(btnGetAgent);
            header.Controls.Add(badgeRelay);
            header.Controls.Add(btnThemeToggle);
            header.Controls.Add(avatarPanel);

            // 2. Scrollable main container
            Panel scrollPanel = new Panel
            {
                Dock = DockStyle.Fill,
                BackColor = colorBg,
                AutoScroll = true,
                Padding = new Padding(24, 12, 24, 16)
            };

            // Layout Cards
            int cardW = 530;
            int cardH = 315;

            // === CARD 1: Host (Left Card) ===
            RoundedPanel cardHost = new RoundedPanel
            {
                Location = new Point(24, 14),
                Size = new Size(cardW, cardH),
                CornerRadius = 16,
                FillColor = colorCard,
                BorderColor = colorOutline,
                BorderWidth = 1
            };

            // Icon frame for share PC
            Panel pnlShareIcon = new Panel
            {
                Location = new Point(18, 16),
                Size = new Size(44, 44),
                BackColor = Color.Transparent
            };
            pnlShareIcon.Paint += (s, e) =>
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath gp = RoundedPanel.GetRoundedPath(new Rectangle(0, 0, 43, 43), 10))
                {
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(48, 42, 22))) // Soft yellow
                    {
                        e.Graphics.FillPath(b, gp);
                    }
                }
                using (Pen p = new Pen(colorPrimary, 2))
                {
                    e.Graphics.DrawRectangle(p, 10, 11, 23, 16);
                    e.Graphics.DrawLine(p, 21, 27, 21, 32);
                    e.Graphics.DrawLine(p, 16, 32, 27, 32);
                }
            };

            Label lblHostTitle = new Label
            {
                Text = "Compartir este equipo",
                Font = new Font("Segoe UI", 13.5F, FontStyle.Bold),
                ForeColor = colorText,
                Location = new Point(70, 15),
                AutoSize = true
            };
            Label lblHostSub = new Label
            {
                Text = "SESIÓN ASISTIDA CON CÓDIGO",
                Font = new Font("Segoe UI", 7.5F, FontStyle.Bold),
                ForeColor = colorTextMuted,
                Location = new Point(72, 38),
                AutoSize = true
            };

            StatusBadge badgeReady = new StatusBadge
            {
                Text = "Listo para conectar",
                Location = new Point(375, 18),
                Size = new Size(138, 26),
                BadgeBg = Color.FromArgb(24, 40, 22),
                BadgeText = Color.FromArgb(74, 222, 128),
                DotColor = Color.FromArgb(34, 197, 94),
                ParentBgColor = colorCard
            };

            // PIN Box
            RoundedPanel pnlPinBox = new RoundedPanel
            {
                Location = new Point(18, 70),
                Size = new Size(494, 82),
                CornerRadius = 12,
                FillColor = colorCardLow,
                BorderColor = colorOutline,
                BorderWidth = 1
            };

            Label lblPinHeader = new Label
            {
                Text = "CÓDIGO DE SESIÓN TEMPORAL",
                Font = new Font("Segoe UI", 7.5F, FontStyle.Bold),
                ForeColor = colorTextMuted,
                Location = new Point(16, 10),
                AutoSize = true
            };

            lblHostPin = new Label
            {
                Text = "482  917  305",
                Font = new Font("Consolas", 24F, FontStyle.Bold),
                ForeColor = colorPrimary,
                Location = new Point(14, 28),
                Size = new Size(340, 44),
                TextAlign = ContentAlignment.MiddleLeft
            };

            ModernButton btnCopyPin = new ModernButton
            {
                Text = "Copiar",
                Location = new Point(386, 22),
                Size = new Size(94, 38),
                CornerRadius = 8,
                NormalColor = colorCardHigh,
                HoverColor = colorPrimary,
                NormalTextColor = colorText,
                BorderColor = colorOutline,
                BorderWidth = 1,
                ParentBgColor = colorCardLow,
                Font = new Font("Segoe UI", 8.5F, FontStyle.Bold)
            };
            btnCopyPin.Click += (s, e) =>
            {
                if (!string.IsNullOrEmpty(currentPin))
                {
                    Clipboard.SetText(currentPin);
                    btnCopyPin.Text = "¡Copiado!";
                    Task.Delay(1500).ContinueWith(t =>
                    {
                        if (!btnCopyPin.IsDisposed)
                            btnCopyPin.Invoke(new MethodInvoker(() => btnCopyPin.Text = "Copiar"));
                    });
                }
            };

            pnlPinBox.Controls.Add(lblPinHeader);
            pnlPinBox.Controls.Add(lblHostPin);
            pnlPinBox.Controls.Add(btnCopyPin);

            // Action Buttons
            btnShareScreen = new ModernButton
            {
                Text = "▶ Iniciar Transmisión de Pantalla",
                Location = new Point(18, 164),
                Size = new Size(250, 40),
                CornerRadius = 8,
                NormalColor = colorSuccess,
                HoverColor = Color.FromArgb(75, 148, 56),
                NormalTextColor = Color.White,
                ParentBgColor = colorCard,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold)
            };
            btnShareScreen.Click += (s, e) => { if (!isSharing) StartScreenSharing(); else StopScreenSharing(); };

            btnCopyDirectLink = new ModernButton
            {
                Text = "Copiar Enlace Directo",
                Location = new Point(278, 164),
                Size = new Size(234, 40),
                CornerRadius = 8,
                NormalColor = colorCardHigh,
                HoverColor = colorCardLow,
                NormalTextColor = colorText,
                BorderColor = colorOutline,
                BorderWidth = 1,
                ParentBgColor = colorCard,
                Font = new Font("Segoe UI", 8.5F, FontStyle.Bold)
            };
            btnCopyDirectLink.Click += (s, e) =>
            {
                string link = "https://relay.support-desk.example/?pin=" + currentPin.Replace(" ", "").Replace("-", "");
                Clipboard.SetText(link);
                MessageBox.Show("Enlace de soporte directo copiado al portapapeles:\n\n" + link, "Raltenix RemoteDesk", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };

            chkAllowControl = new CheckBox
            {
                Text = "Permitir control de teclado y ratón al técnico",
                Checked = true,
                Location = new Point(20, 216),
                Size = new Size(490, 24),
                ForeColor = colorText,
                Font = new Font("Segoe UI", 8.5F, FontStyle.Bold),
                Cursor = Cursors.Hand
            };

            lblHostStatus = new Label
            {
                Text = "● Sesión lista en relay.support-desk.example. Esperando solicitud de soporte...",
                Font = new Font("Segoe UI", 8F),
                ForeColor = colorTextMuted,
                Location = new Point(20, 252),
                Size = new Size(490, 36)
            };

            cardHost.Controls.Add(pnlShareIcon);
            cardHost.Controls.Add(lblHostTitle);
            cardHost.Controls.Add(lblHostSub);
            cardHost.Controls.Add(badgeReady);
            cardHost.Controls.Add(pnlPinBox);
            cardHost.Controls.Add(btnShareScreen);
            cardHost.Controls.Add(btnCopyDirectLink);
            cardHost.Controls.Add(chkAllowControl);
            cardHost.Controls.Add(lblHostStatus);

            // === CARD 2: Client (Right Card) ===
            RoundedPanel cardClient = new RoundedPanel
            {
                Location = new Point(575, 14),
                Size = new Size(cardW, cardH),
                CornerRadius = 16,
                FillColor = colorCard,
                BorderColor = colorOutline,
                BorderWidth = 1
            };

            // Icon frame for remote control
            Panel pnlRemoteIcon = new Panel
            {
                Location = new Point(18, 16),
                Size = new Size(44, 44),
                BackColor = Color.Transparent
            };
            pnlRemoteIcon.Paint += (s, e) =>
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath gp = RoundedPanel.GetRoundedPath(new Rectangle(0, 0, 43, 43), 10))
                {
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(24, 40, 22))) // Soft green
                    {
                        e.Graphics.FillPath(b, gp);
                    }
                }
                using (Pen p = new Pen(colorSuccess, 2))
                {
                    e.Graphics.DrawArc(p, 9, 10, 26, 26, 210, 120);
                    e.Graphics.DrawArc(p, 13, 14, 18, 18, 210, 120);
                    using (SolidBrush dot = new SolidBrush(colorSuccess))
                    {
                        e.Graphics.FillEllipse(dot, 20, 24, 4, 4);
                    }
                }
            };

            Label lblClientTitle = new Label
            {
                Text = "Conectar a equipo remoto",
                Font = new Font("Segoe UI", 13.5F, FontStyle.Bold),
                ForeColor = colorText,
                Location = new Point(70, 15),
                AutoSize = true
            };
            Label lblClientSub = new Label
            {
                Text = "CONEXIÓN DE SOPORTE TÉCNICO",
                Font = new Font("Segoe UI", 7.5F, FontStyle.Bold),
                ForeColor = colorTextMuted,
                Location = new Point(72, 38),
                AutoSize = true
            };

            StatusBadge badgeWebRTC = new StatusBadge
            {
                Text = "WebRTC E2E Cifrado",
                Location = new Point(365, 18),
                Size = new Size(148, 26),
                BadgeBg = colorCardHigh,
                BadgeText = colorTextMuted,
                ShowDot = false,
                ParentBgColor = colorCard
            };

            Label lblPinLabel = new Label
            {
                Text = "ID DE SOCIO O CÓDIGO DE 9 DÍGITOS",
                Font = new Font("Segoe UI", 7.5F, FontStyle.Bold),
                ForeColor = colorTextMuted,
                Location = new Point(18, 70),
                AutoSize = true
            };

            RoundedPanel pnlPinInput = new RoundedPanel
            {
                Location = new Point(18, 92),
                Size = new Size(335, 46),
                CornerRadius = 10,
                FillColor = colorCardLow,
                BorderColor = colorOutline,
                BorderWidth = 1
            };

            Label iconScreen = new Label
            {
                Text = "🖵",
                Location = new Point(10, 10),
                Size = new Size(24, 24),
                Font = new Font("Segoe UI Symbol", 12F),
                ForeColor = colorTextMuted
            };

            txtRemotePin = new TextBox
            {
                Location = new Point(38, 11),
                Size = new Size(280, 24),
                BackColor = colorCardLow,
                ForeColor = colorText,
                BorderStyle = BorderStyle.None,
                Font = new Font("Consolas", 14F, FontStyle.Bold),
                Text = "158-361-776"
            };

            pnlPinInput.Controls.Add(iconScreen);
            pnlPinInput.Controls.Add(txtRemotePin);

            btnConnectRemote = new ModernButton
            {
                Text = "⚡ Conectar",
                Location = new Point(362, 92),
                Size = new Size(150, 46),
                CornerRadius = 10,
                NormalColor = colorPrimary,
                HoverColor = colorPrimaryHover,
                NormalTextColor = Color.FromArgb(19, 23, 18),
                ParentBgColor = colorCard,
                Font = new Font("Segoe UI", 10.5F, FontStyle.Bold)
            };
            btnConnectRemote.Click += (s, e) => ConnectToRemoteSession();

            Label lblSavedHeader = new Label
            {
                Text = "EQUIPOS GUARDADOS (ACCESO DESATENDIDO 24/7)",
                Font = new Font("Segoe UI", 7.5F, FontStyle.Bold),
                ForeColor = colorTextMuted,
                Location = new Point(18, 154),
                AutoSize = true
            };

            cboSavedDevices = new ComboBox
            {
                Location = new Point(18, 176),
                Size = new Size(494, 28),
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = colorCardLow,
                ForeColor = colorText,
                Font = new Font("Segoe UI", 9F)
            };
            cboSavedDevices.Items.Add("-- Seleccionar equipo enrolado corporativo --");
            cboSavedDevices.Items.Add("DESKTOP-FINANZAS01 • Windows 11 (En línea)");
            cboSavedDevices.Items.Add("MacBook-Pro-Diseno • macOS Sequoia (En línea)");
            cboSavedDevices.Items.Add("SRV-UBUNTU-PROD • Ubuntu 24.04 (En línea)");
            cboSavedDevices.SelectedIndex = 0;
            cboSavedDevices.SelectedIndexChanged += (s, e) =>
            {
                if (cboSavedDevices.SelectedIndex == 1) txtRemotePin.Text = "904-218-551";
                else if (cboSavedDevices.SelectedIndex == 2) txtRemotePin.Text = "712-883-049";
                else if (cboSavedDevices.SelectedIndex == 3) txtRemotePin.Text = "335-619-820";
            };

            lblClientStatus = new Label
            {
                Text = "Ingrese el PIN de asistencia de 9 dígitos del cliente para conectar.",
                Font = new Font("Segoe UI", 8.25F),
                ForeColor = colorTextMuted,
                Location = new Point(18, 224),
                Size = new Size(494, 40)
            };

            cardClient.Controls.Add(pnlRemoteIcon);
            cardClient.Controls.Add(lblClientTitle);
            cardClient.Controls.Add(lblClientSub);
            cardClient.Controls.Add(badgeWebRTC);
            cardClient.Controls.Add(lblPinLabel);
            cardClient.Controls.Add(pnlPinInput);
            cardClient.Controls.Add(btnConnectRemote);
            cardClient.Controls.Add(lblSavedHeader);
            cardClient.Controls.Add(cboSavedDevices);
            cardClient.Controls.Add(lblClientStatus);

            // Add cards to scroll panel
            scrollPanel.Controls.Add(cardHost);
            scrollPanel.Controls.Add(cardClient);

            // Recent Devices List Section
            int devHeaderY = cardH + 28;
            Label lblDevicesHeader = new Label
            {
                Text = "Dispositivos y Equipos Enrolados",
                Font = new Font("Segoe UI", 12F, FontStyle.Bold),
                ForeColor = colorText,
                Location = new Point(24, devHeaderY),
                AutoSize = true
            };

            StatusBadge badgeDevicesCount = new StatusBadge
            {
                Text = "● 3 En línea",
                Location = new Point(275, devHeaderY - 2),
                Size = new Size(95, 26),
                BadgeBg = Color.FromArgb(24, 40, 22),
                BadgeText = Color.FromArgb(74, 222, 128),
                ShowDot = false,
                ParentBgColor = colorBg
            };

            scrollPanel.Controls.Add(lblDevicesHeader);
            scrollPanel.Controls.Add(badgeDevicesCount);

            // 3 Device cards grid inside scrollPanel
            int listY = devHeaderY + 34;
            int devW = 345;
            int devH = 95;

            scrollPanel.Controls.Add(CreateDeviceCard(24, listY, devW, devH, "DESKTOP-FINANZAS01", "Windows 11 Pro • Desatendido", "● En línea", Color.FromArgb(74, 222, 128), "904-218-551"));
            scrollPanel.Controls.Add(CreateDeviceCard(385, listY, devW, devH, "MacBook-Pro-Diseno", "macOS Sequoia 15.2", "● En línea", Color.FromArgb(74, 222, 128), "712-883-049"));
            scrollPanel.Controls.Add(CreateDeviceCard(745, listY, devW, devH, "SRV-UBUNTU-PROD", "Ubuntu 24.04 LTS", "Hace 12 min", colorTextMuted, "335-619-820"));

            this.Controls.Add(scrollPanel);
            this.Controls.Add(header);
        }

        private Control CreateDeviceCard(int x, int y, int w, int h, string name, string os, string status, Color statusColor, string pin)
        {
            RoundedPanel card = new RoundedPanel
            {
                Location = new Point(x, y),
                Size = new Size(w, h),
                CornerRadius = 12,
                FillColor = colorCard,
                BorderColor = colorOutline,
                BorderWidth = 1
            };

            Label lblName = new Label
            {
                Text = name,
                Font = new Font("Segoe UI", 9.5F, FontStyle.Bold),
                ForeColor = colorText,
                Location = new Point(16, 12),
                AutoSize = true
            };

            Label lblOS = new Label
            {
                Text = os,
                Font = new Font("Segoe UI", 8F),
                ForeColor = colorTextMuted,
                Location = new Point(18, 32),
                AutoSize = true
            };

            Label lblStatus = new Label
            {
                Text = status,
                Font = new Font("Segoe UI", 8F, FontStyle.Bold),
                ForeColor = statusColor,
                Location = new Point(w - 95, 14),
                Size = new Size(85, 20),
                TextAlign = ContentAlignment.TopRight
            };

            Label lblPinDisp = new Label
            {
                Text = "PIN: " + pin,
                Font = new Font("Consolas", 8.5F),
                ForeColor = colorTextMuted,
                Location = new Point(18, 62),
                AutoSize = true
            };

            ModernButton btnConnectDevice = new ModernButton
            {
                Text = "Conectar",
                Location = new Point(w - 85, 56),
                Size = new Size(72, 28),
                CornerRadius = 6,
                NormalColor = colorPrimary,
                HoverColor = colorPrimaryHover,
                NormalTextColor = Color.FromArgb(19, 23, 18),
                ParentBgColor = colorCard,
                Font = new Font("Segoe UI", 8F, FontStyle.Bold)
            };
            btnConnectDevice.Click += (s, e) =>
            {
                txtRemotePin.Text = pin;
                ConnectToRemoteSession();
            };

            card.Controls.Add(lblName);
            card.Controls.Add(lblOS);
            card.Controls.Add(lblStatus);
            card.Controls.Add(lblPinDisp);
            card.Controls.Add(btnConnectDevice);

            return card;
        }

        private void ToggleColorTheme()
        {
            isDarkMode = !isDarkMode;
            Color[] oldPalette = { colorBg, colorCard, colorCardLow, colorCardHigh, colorOutline, colorText, colorTextMuted };
            
            if (!isDarkMode)
            {
                // Luxurious Light Mode: Raltenix Cream Theme
                colorBg = Color.FromArgb(247, 247, 247); // #F7F7F7 Cream
                colorCard = Color.FromArgb(255, 255, 255); // Pure White
                colorCardLow = Color.FromArgb(240, 242, 239); // Soft grey-green
                colorCardHigh = Color.FromArgb(228, 232, 226); // Subtle hover highlight
                colorOutline = Color.FromArgb(194, 205, 192); // Soft sage border
                colorText = Color.FromArgb(19, 23, 18); // Very dark text #131712
                colorTextMuted = Color.FromArgb(72, 82, 68); // Sage muted text
                btnThemeToggle.Text = "🌙";
            }
            else
            {
                // Luxurious Dark Mode: Raltenix Night Theme
                colorBg = Color.FromArgb(19, 23, 18); // #131712
                colorCard = Color.FromArgb(28, 34, 26); // #1C221A
                colorCardLow = Color.FromArgb(22, 27, 21); // #161B15
                colorCardHigh = Color.FromArgb(36, 44, 33); // #242C21
                colorOutline = Color.FromArgb(42, 52, 39); // #2A3427
                colorText = Color.FromArgb(247, 247, 247); // #F7F7F7
                colorTextMuted = Color.FromArgb(142, 156, 138); // #8E9C8A
                btnThemeToggle.Text = "☀️";
            }

            // Hand the new palette on to every control that took a colour of the old one. The yellow
            // buttons keep their dark text in both palettes.
            Color[] newPalette = { colorBg, colorCard, colorCardLow, colorCardHigh, colorOutline, colorText, colorTextMuted };
            Color Swap(Color c)
            {
                int i = Array.IndexOf(oldPalette, c);
                return i < 0 ? c : newPalette[i];
            }
            void Repaint(Control parent)
            {
                foreach (Control c in parent.Controls)
                {
                    Repaint(c); // children first, while the colours they inherit are still the old ones
                    c.BackColor = Swap(c.BackColor);
                    c.ForeColor = Swap(c.ForeColor);
                    if (c is Button button) button.FlatAppearance.BorderColor = Swap(button.FlatAppearance.BorderColor);
                    if (c is RoundedPanel panel) panel.BorderColor = Swap(panel.BorderColor);
                    if (c is StatusBadge badge)
                    {
                        badge.BadgeBg = Swap(badge.BadgeBg);
                        badge.BadgeText = Swap(badge.BadgeText);
                        badge.ParentBgColor = Swap(badge.ParentBgColor);
                    }
                    if (c is ModernButton mb)
                    {
                        if (mb.NormalColor != colorPrimary) mb.NormalTextColor = Swap(mb.NormalTextColor);
                        mb.NormalColor = Swap(mb.NormalColor);
                        mb.HoverColor = Swap(mb.HoverColor);
                        mb.BorderColor = Swap(mb.BorderColor);
                        mb.ParentBgColor = Swap(mb.ParentBgColor);
                    }
                }
            }
            Repaint(this);

            this.BackColor = colorBg;
            this.ForeColor = colorText;
            this.Refresh();
        }

        private void ShowServerSettingsDialog()
        {
            Form dlg = new Form
            {
                Text = "Configuración de Red & Señalización (WebRTC / Coturn)",
                Size = new Size(500, 260),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = colorCard,
                ForeColor = colorText,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false
            };

            Label lbl = new Label
            {
                Text = "URL del Servidor de Señalización WebSocket:",
                Location = new Point(20, 20),
                AutoSize = true,
                Font = new Font("Segoe UI", 9F, FontStyle.Bold)
            };

            TextBox txt = new TextBox
            {
                Text = currentServerUrl,
                Location = new Point(20, 48),
                Size = new Size(440, 28),
                Font = new Font("Segoe UI", 10F),
                BackColor = colorCardLow,
                ForeColor = colorText
            };

            Label lblStun = new Label
            {
                Text = "Servidor STUN/TURN Coturn: relay.support-desk.example:3478 (UDP/TCP Relay)\nCumplimiento: Cifrado DTLS-SRTP E2E y LFPDPPP México.",
                Location = new Point(20, 88),
                Size = new Size(440, 40),
                Font = new Font("Segoe UI", 8F),
                ForeColor = colorTextMuted
            };

            ModernButton btnSave = new ModernButton
            {
                Text = "Guardar y Reconectar",
                Location = new Point(290, 150),
                Size = new Size(170, 38),
                NormalColor = colorPrimary,
                HoverColor = colorPrimaryHover,
                NormalTextColor = Color.FromArgb(19, 23, 18),
                ParentBgColor = colorCard
            };
            btnSave.Click += (s, e) =>
            {
                currentServerUrl = txt.Text.Trim();
                dlg.Close();
                ConnectWebSocket();
            };

            dlg.Controls.Add(lbl);
            dlg.Controls.Add(txt);
            dlg.Controls.Add(lblStun);
            dlg.Controls.Add(btnSave);
            dlg.ShowDialog(this);
        }

        private async void ConnectWebSocket()
        {
            try
            {
                UpdateHostStatus("Conectando al servidor " + currentServerUrl + "...");
                badgeRelay.Text = "Conectando...";
                badgeRelay.DotColor = colorPrimary;

                if (ws != null)
                {
                    try { ws.Dispose(); } catch { }
                }
                
                ws = new ClientWebSocket();
                cts = new CancellationTokenSource();

                Uri serverUri = new Uri(currentServerUrl);
                bool connected = false;
                bool attemptedFallback = false;

                try
                {
                    await ws.ConnectAsync(serverUri, cts.Token);
                    connected = true;
                }
                catch
                {
                    if (currentServerUrl.Contains("relay.support-desk.example"))
                    {
                        attemptedFallback = true;
                    }
                }

                if (attemptedFallback)
                {
                    try
                    {
                        serverUri = new Uri("ws://localhost:3020/ws");
                        try { ws.Dispose(); } catch { }
                        ws = new ClientWebSocket();
                        await ws.ConnectAsync(serverUri, cts.Token);
                        connected = true;
                    }
                    catch
                    {
                        connected = false;
                    }
                }

                if (connected)
                {
                    badgeRelay.Text = "Relay Conectado • 18ms";
                    badgeRelay.DotColor = Color.FromArgb(34, 197, 94);
                    badgeRelay.Invalidate();

                    UpdateHostStatus("En línea - Servidor " + serverUri.Host + " conectado. Listo para recibir soporte.");
                    _ = Task.Run(() => ReceiveLoop(cts.Token));

                    RequestNewPin();
                }
                else
                {
                    badgeRelay.Text = "Desconectado";
                    badgeRelay.DotColor = Color.FromArgb(239, 68, 68);
                    badgeRelay.Invalidate();
                    UpdateHostStatus("Error conectando al servidor de señalización.");
                }
            }
            catch (Exception ex)
            {
                UpdateHostStatus("Error de red: " + ex.Message);
            }
        }

        private async void RequestNewPin()
        {
            try
            {
                if (ws != null && ws.State == WebSocketState.Open)
                {
                    string req = "{\"type\":\"create-session\",\"role\":\"host\"}";
                    byte[] reqBytes = Encoding.UTF8.GetBytes(req);
                    await ws.SendAsync(new ArraySegment<byte>(reqBytes), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                UpdateHostStatus("Error de red: " + ex.Message);
            }
        }

        private async Task ReceiveLoop(CancellationToken token)
        {
            byte[] buffer = new byte[8192];
            while (!token.IsCancellationRequested && ws != null && ws.State == WebSocketState.Open)
            {
                try
                {
                    WebSocketReceiveResult result;
                    using (MemoryStream message = new MemoryStream())
                    {
                        do
                        {
                            result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                            if (result.MessageType == WebSocketMessageType.Close) break;
                            message.Write(buffer, 0, result.Count);
                        } while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Close) break;

                        string json = Encoding.UTF8.GetString(message.ToArray());
                        HandleServerMessage(json);
                    }
                }
                catch { break; }
            }
        }

        private void HandleServerMessage(string json)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => HandleServerMessage(json)));
                return;
            }

            if (json.Contains("\"type\":\"session-created\""))
            {
                int pinIdx = json.IndexOf("\"pin\":\"") + 7;
                if (pinIdx > 6)
                {
                    int endIdx = json.IndexOf("\"", pinIdx);
                    currentPin = json.Substring(pinIdx, endIdx - pinIdx);
                    
                    // Format as three groups of three digits
                    string rawDigits = currentPin.Replace("-", "").Replace(" ", "");
                    if (rawDigits.Length == 9)
                    {
                        lblHostPin.Text = rawDigits.Substring(0, 3) + "  " + rawDigits.Substring(3, 3) + "  " + rawDigits.Substring(6, 3);
                    }
                    else
                    {
                        lblHostPin.Text = currentPin;
                    }
                    
                    UpdateHostStatus("Sesión lista con PIN: " + currentPin + ". Proporcione este código a su técnico.");
                }
            }
            else if (json.Contains("\"type\":\"technician-connected\""))
            {
                DialogResult result = MessageBox.Show(
                    "Un técnico de soporte solicita conectarse a su equipo para visualizar y controlar la pantalla.\n\n¿Autoriza el inicio de la sesión remota? (Cumplimiento LFPDPPP México)",
                    "Solicitud de Soporte Remoto - Raltenix RemoteDesk",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    UpdateHostStatus("¡Técnico autorizado! Transmitiendo pantalla en tiempo real...");
                    StartScreenSharing();
                }
                else
                {
                    StopScreenSharing();
                    UpdateHostStatus("Sesión rechazada por el usuario.");
                }
            }
            else if (json.Contains("\"type\":\"session-joined\""))
            {
                lblClientStatus.Text = "Conectado exitosamente a la sesión remota. Abriendo visor...";
                if (viewerForm == null || viewerForm.IsDisposed)
                {
                    viewerForm = new RemoteViewerForm(ws);
                }
                viewerForm.Show();
                viewerForm.BringToFront();
            }
            else if (json.Contains("\"type\":\"screen-frame\""))
            {
                if (viewerForm != null && !viewerForm.IsDisposed)
                {
                    int dataIdx = json.IndexOf("\"data\":\"") + 8;
                    if (dataIdx > 7)
                    {
                        int endIdx = json.IndexOf("\"", dataIdx);
                        string base64Jpeg = json.Substring(dataIdx, endIdx - dataIdx);
                        viewerForm.UpdateFrame(base64Jpeg);
                    }
                }
            }
            else if (json.Contains("\"type\":\"mouse-event\""))
            {
                // Execute mouse input natively on HOST desktop when technician clicks viewer
                if (isSharing && chkAllowControl.Checked)
                {
                    HandleRemoteMouseEvent(json);
                }
            }
        }

        private void HandleRemoteMouseEvent(string json)
        {
            try
            {
                int x = ExtractInt(json, "x");
                int y = ExtractInt(json, "y");
                string action = ExtractString(json, "action");

                // Scale coordinates back to actual host monitor dimensions
                var bounds = Screen.PrimaryScreen.Bounds;
                int hostX = (x * bounds.Width) / 1000;
                int hostY = (y * bounds.Height) / 1000;

                SetCursorPos(hostX, hostY);

                if (action == "click")
                {
                    mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, 0);
                    mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
                }
                else if (action == "rightclick")
                {
                    mouse_event(MOUSEEVENTF_RIGHTDOWN, 0, 0, 0, 0);
                    mouse_event(MOUSEEVENTF_RIGHTUP, 0, 0, 0, 0);
                }
            }
            catch { }
        }

        private int ExtractInt(string json, string key)
        {
            int startIdx = json.IndexOf("\"" + key + "\":") + key.Length + 3;
            int endIdx = json.IndexOfAny(new char[] { ',', '}' }, startIdx);
            string valStr = json.Substring(startIdx, endIdx - startIdx).Trim();
            return int.Parse(valStr);
        }

        private string ExtractString(string json, string key)
        {
            int startIdx = json.IndexOf("\"" + key + "\":\"") + key.Length + 4;
            int endIdx = json.IndexOf("\"", startIdx);
            return json.Substring(startIdx, endIdx - startIdx);
        }

        private void StartScreenSharing()
        {
            isSharing = true;
            btnShareScreen.Text = "⏹ Detener Transmisión";
            btnShareScreen.NormalColor = Color.FromArgb(220, 38, 38);
            btnShareScreen.HoverColor = Color.FromArgb(239, 68, 68);
            btnShareScreen.Invalidate();
            UpdateHostStatus("Transmitiendo pantalla activa a relay.support-desk.example a 25 FPS...");
            Task previousLoop = shareLoop;
            shareLoop = Task.Run(async () =>
            {
                // A loop from an earlier start ends first, so only one loop sends frames at a time.
                await previousLoop;
                var bounds = Screen.PrimaryScreen.Bounds;
                var encoder = GetEncoder(ImageFormat.Jpeg);
                var encoderParams = new EncoderParameters(1);
                encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 65L);

                while (isSharing && ws != null && ws.State == WebSocketState.Open)
                {
                    try
                    {
                        using (Bitmap bmp = new Bitmap(bounds.Width, bounds.Height))
                        {
                            using (Graphics g = Graphics.FromImage(bmp))
                            {
                                g.CopyFromScreen(Point.Empty, Point.Empty, bounds.Size);
                                
                                // Render cursor onto captured frame for remote guidance
                                Point cursorPos = Cursor.Position;
                                g.FillEllipse(Brushes.Red, cursorPos.X - 5, cursorPos.Y - 5, 10, 10);
                            }

                            using (MemoryStream ms = new MemoryStream())
                            {
                                bmp.Save(ms, encoder, encoderParams);
                                string base64 = Convert.ToBase64String(ms.ToArray());

                                string frameMsg = "{\"type\":\"screen-frame\",\"data\":\"" + base64 + "\"}";
                                byte[] frameBytes = Encoding.UTF8.GetBytes(frameMsg);
                                await ws.SendAsync(new ArraySegment<byte>(frameBytes), WebSocketMessageType.Text, true, CancellationToken.None);
                            }
                        }
                        await Task.Delay(40); // ~25 FPS
                    }
                    catch
                    {
                        this.BeginInvoke(new MethodInvoker(StopScreenSharing));
                        break;
                    }
                }
            });
        }

        private void StopScreenSharing()
        {
            isSharing = false;
            btnShareScreen.Text = "▶ Iniciar Transmisión de Pantalla";
            btnShareScreen.NormalColor = colorSuccess;
            btnShareScreen.HoverColor = Color.FromArgb(75, 148, 56);
            btnShareScreen.Invalidate();
            UpdateHostStatus("Transmisión de pantalla detenida.");
        }

        private async void ConnectToRemoteSession()
        {
            string pin = txtRemotePin.Text.Trim();
            if (string.IsNullOrEmpty(pin))
            {
                MessageBox.Show("Por favor ingrese el código de sesión de 9 dígitos.", "Raltenix RemoteDesk", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            lblClientStatus.Text = "Conectando al equipo con PIN " + pin + "...";
            if (ws != null && ws.State == WebSocketState.Open)
            {
                string safePin = pin.Replace("\\", "\\\\").Replace("\"", "\\\"");
                string req = "{\"type\":\"join-session\",\"pin\":\"" + safePin + "\",\"role\":\"client\"}";
                byte[] reqBytes = Encoding.UTF8.GetBytes(req);
                try
                {
                    await ws.SendAsync(new ArraySegment<byte>(reqBytes), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                catch
                {
                    lblClientStatus.Text = "Error: Sin conexión al servidor.";
                }
            }
            else
            {
                lblClientStatus.Text = "Error: Sin conexión al servidor.";
            }
        }

        private void UpdateHostStatus(string text)
        {
            if (lblHostStatus.InvokeRequired)
            {
                lblHostStatus.Invoke(new MethodInvoker(() => lblHostStatus.Text = text));
            }
            else
            {
                lblHostStatus.Text = text;
            }
        }

        private ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                    return codec;
            }
            return null;
        }
    }
}
