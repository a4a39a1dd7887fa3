using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DraraRex.Tests
{
    /// <summary>The jobs of the main window that need no relay.</summary>
    public class MainFormTests
    {
        [Fact]
        public void OpensWithHeaderBothCardsAndThreeDeviceCards()
        {
            MainForm form = Ui.OpenMainForm();
            try
            {
                Ui.Do(() =>
                {
                    foreach (string button in new[] { "Escritorio Remoto", "Visor de Sesión", "Servidor", "Descargar Agente", "☀️", "▶ Iniciar Transmisión de Pantalla", "⚡ Conectar" })
                        Assert.NotNull(Ui.Find<Button>(form, button));
                    foreach (string label in new[] { "DRARAREX", "Compartir este equipo", "482  917  305", "Conectar a equipo remoto", "DESKTOP-FINANZAS01", "MacBook-Pro-Diseno", "SRV-UBUNTU-PROD" })
                        Assert.NotNull(Ui.Find<Label>(form, label));
                    Assert.NotNull(Ui.Find<StatusBadge>(form));
                    Assert.Equal(3, Ui.Find<Label>(form, "DESKTOP-FINANZAS01").Parent.Parent.Controls.OfType<RoundedPanel>().Count(card => Ui.Find<Button>(card, "Conectar") != null));
                });
            }
            finally
            {
                Ui.Do(form.Close);
            }
        }

        [Fact]
        public void CopyPinPutsThePinOnTheClipboardAndTheButtonReturns()
        {
            MainForm form = Ui.OpenMainForm();
            try
            {
                Ui.Click(form, "Copiar");
                Ui.WaitFor(() => Ui.Find<Button>(form, "¡Copiado!") != null, "¡Copiado!");
                Assert.Equal("482-917-305", Ui.Do(() => Clipboard.GetText()));
                Ui.WaitFor(() => Ui.Find<Button>(form, "Copiar") != null, "Copiar again");
            }
            finally
            {
                Ui.Do(form.Close);
            }
        }

        [Fact]
        public void CopyDirectLinkPutsThePinDigitsInALinkAndShowsIt()
        {
            MainForm form = Ui.OpenMainForm();
            try
            {
                Ui.Click(form, "Copiar Enlace Directo");
                Form box = Ui.WaitForWindow("Raltenix RemoteDesk");
                Assert.Equal("https://relay.support-desk.example/?pin=482917305", Ui.Do(() => Clipboard.GetText()));
                Ui.Answer(box, DialogResult.OK);
            }
            finally
            {
                Ui.Do(form.Close);
            }
        }

        [Fact]
        public void PickingASavedDevicePutsItsPinInThePinBox()
        {
            MainForm form = Ui.OpenMainForm();
            try
            {
                Ui.Do(() =>
                {
                    ComboBox devices = Ui.Find<ComboBox>(form);
                    TextBox pin = Ui.Find<TextBox>(form);
                    string[] pins = { "904-218-551", "712-883-049", "335-619-820" };
                    for (int i = 1; i <= 3; i++)
                    {
                        devices.SelectedIndex = i;
                        Assert.Equal(pins[i - 1], pin.Text);
                    }
                });
            }
            finally
            {
                Ui.Do(form.Close);
            }
        }

        [Fact]
        public void ThemeToggleRepaintsTheWindowInTheLightPaletteAndBack()
        {
            MainForm form = Ui.OpenMainForm();
            try
            {
                Label title = Ui.Do(() => Ui.Find<Label>(form, "Compartir este equipo"));
                Label pin = Ui.Do(() => Ui.Field<Label>(form, "lblHostPin"));
                TextBox remotePin = Ui.Do(() => Ui.Field<TextBox>(form, "txtRemotePin"));
                string shownPin = Ui.Do(() => pin.Text);

                Ui.Click(form, "☀️");
                Ui.Do(() =>
                {
                    Assert.Equal(Color.FromArgb(255, 255, 255), ((RoundedPanel)title.Parent).FillColor);
                    Assert.Equal(Color.FromArgb(19, 23, 18), title.ForeColor);
                    Assert.Equal(Color.FromArgb(240, 242, 239), remotePin.BackColor);
                    Assert.Equal(shownPin, pin.Text);
                });

                Ui.Click(form, "🌙");
                Ui.Do(() =>
                {
                    Assert.Equal(Color.FromArgb(28, 34, 26), ((RoundedPanel)title.Parent).FillColor);
                    Assert.Equal(Color.FromArgb(247, 247, 247), title.ForeColor);
                    Assert.Equal(Color.FromArgb(22, 27, 21), remotePin.BackColor);
                    Assert.Equal(Color.FromArgb(19, 23, 18), Ui.Find<ModernButton>(form, "⚡ Conectar").NormalTextColor);
                });
            }
            finally
            {
                Ui.Do(form.Close);
            }
        }

        [Fact]
        public void SessionViewerOpensOnceWithItsToolbar()
        {
            MainForm form = Ui.OpenMainForm();
            try
            {
                Ui.Click(form, "Visor de Sesión");
                Ui.Click(form, "Visor de Sesión");
                RemoteViewerForm viewer = Ui.WaitForViewer();
                Ui.Do(() =>
                {
                    Assert.Single(Application.OpenForms.OfType<RemoteViewerForm>());
                    Assert.NotNull(Ui.Find<Button>(viewer, "Ctrl+Alt+Del"));
                    Assert.NotNull(Ui.Find<Button>(viewer, "✕ Desconectar"));
                    viewer.Close();
                });
            }
            finally
            {
                Ui.Do(form.Close);
            }
        }
    }
}
