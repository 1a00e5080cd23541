/*
 * Hosts the main window's templated layout. Once the template is applied, it looks up the named
 * parts and shows the application main window's icon in both a small and a large image. It then
 * shows either the title content or the small icon, depending on whether the menu is open.
 * MenuStateChanged saves the menu state to the system configuration, repeats that switch and fades
 * the small icon's opacity over 100 ms. The parts exist only after OnApplyTemplate, so later uses
 * of them check for null first.
 */
using SCADA.CommonLib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SCADA_DAQ.Plugin.CoreUI
{
    public class MainGrid : BaseMainGrid, IBaseWindowGrid
    {
        Image Img_Icon;
        Image Img_IconLarge;
        ContentPresenter TitleContent;
        UctShowMsg UctShowMsg;

        DoubleAnimation closeMenuAnimation;
        DoubleAnimation openMenuAnimation;

        private MainWindowViewModel MainWindowViewModel { get; set; }

        public MainGrid(MainWindowViewModel mainWindowViewModel):base(mainWindowViewModel)
        {
            // Makes WPF apply the style keyed by this type, which supplies the template whose
            // named parts OnApplyTemplate looks up.
            DefaultStyleKey = typeof(MainGrid);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must contain each named part with the matching type; a missing name
            // yields null, and the icon assignment below then throws.
            Img_Icon = (Image)Template.FindName("Img_Icon", this);
            Img_IconLarge = (Image)Template.FindName("Img_IconLarge", this);
            MainTabControl = (SCADA.CommonCtrl.WpfControl.MyTabControl)Template.FindName("MyTabControl", this);
            UctShowMsg = (UctShowMsg)Template.FindName("UctShowMsg", this);
            TitleContent = (ContentPresenter)Template.FindName("TitleContent", this);

            // Requires Application.Current.MainWindow to be set before the template is applied.
            Img_Icon.Source = Application.Current.MainWindow.Icon;
            Img_IconLarge.Source = Application.Current.MainWindow.Icon;


            if (MenuOpen)
            {
                TitleContent.Visibility = Visibility.Visible;
                Img_Icon.Visibility = Visibility.Collapsed;
            }
            else
            {
                TitleContent.Visibility = Visibility.Collapsed;
                Img_Icon.Visibility = Visibility.Visible;
                // Visible but transparent; the close-menu animation in MenuStateChanged is what
                // raises its opacity to 1.
                Img_Icon.Opacity = 0;
            }
        }





        protected override void CloseThis()
        {
            // Closes the message panel before the base close runs.
            UctShowMsg.Close();
            base.CloseThis();
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            this.TitleContent.Visibility = Visibility.Visible;
        }

        protected override void MenuStateChanged()
        {
            // The state is written to the configuration before any part is touched, so it is
            // stored even if the template has not been applied yet.
            app.SystemConfig.MenuIsExpanded = MenuOpen;
            if (MenuOpen == false)
            {
                // Created on the first collapse and reused on later ones; animating to 1 fades the
                // small icon in when the menu collapses.
                if (closeMenuAnimation == null)
                {
                    closeMenuAnimation = new DoubleAnimation() { To = 1, Duration = TimeSpan.FromMilliseconds(100) };
                }
                // These parts are null until OnApplyTemplate has run, so a state change before
                // that only updates the configuration.
                if (TitleContent != null)
                {
                    TitleContent.Visibility = Visibility.Collapsed;
                }

                if (Img_Icon != null)
                {
                    Img_Icon.Visibility = Visibility.Visible;
                    Img_Icon?.BeginAnimation(OpacityProperty, closeMenuAnimation);
                }
            }
            else
            {
                if (openMenuAnimation == null)
                {
                    // Animates toward 0, but the icon is collapsed in the same step, so it is
                    // already hidden while the fade runs.
                    openMenuAnimation = new DoubleAnimation() { To = 0, Duration = TimeSpan.FromMilliseconds(100) };
                }
                if (TitleContent != null)
                {
                    TitleContent.Visibility = Visibility.Visible;
                }

                if (Img_Icon != null)
                {
                    Img_Icon.Visibility = Visibility.Collapsed;
                    Img_Icon?.BeginAnimation(OpacityProperty, openMenuAnimation);
                }
            }
        }

    }
}
