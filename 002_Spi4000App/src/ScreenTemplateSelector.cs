/*
 * Chooses the data template for the main content from the static ActiveScreen value, looking up
 * each template by key through the main window's resources. The timing screen has four templates,
 * chosen by the active element. Screens without a case, and calls made before a main window
 * exists, fall back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace Spi4000App
{
    public class ScreenTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Shared by every selector instance and read on each SelectTemplate call, so a new value
        /// takes effect the next time a template is selected.
        /// </summary>
        public static SCREENS ActiveScreen;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            Window owner = Application.Current.MainWindow;
            // With no main window there are no resources to search, so the base selector's result
            // is returned.
            if (owner == null)
            {
                return base.SelectTemplate(item, container);
            }

            DataTemplate dataTemplate = null;
            // FindResource searches the window and then the application resources, and throws when
            // a key is not found.
            dataTemplate = (DataTemplate) owner.FindResource("HomeScreenTemplate");

            switch (ActiveScreen)
            {
                case SCREENS.HOME_SCREEN:
                    dataTemplate = (DataTemplate)owner.FindResource("HomeScreenTemplate");
                    break;
                    
                case SCREENS.MANUAL_SCREEN:
                    dataTemplate = (DataTemplate)owner.FindResource("ManualScreenTemplate");
                    break;

                case SCREENS.REPORT:
                    dataTemplate = (DataTemplate)owner.FindResource("ReportScreenTemplate");
                    break;

                case SCREENS.NAMEPLATE:
                    dataTemplate = (DataTemplate)owner.FindResource("NameplateScreenTemplate");
                    break;

                case SCREENS.RESISTANCE:
                    dataTemplate = (DataTemplate)owner.FindResource("ResistanceScreenTemplate");
                    break;

                case SCREENS.BREAKER_SETTINGS:
                    dataTemplate = (DataTemplate)owner.FindResource("BreakerSettingsTemplate");
                    break;
                case SCREENS.MOLDED_CASE:
                    dataTemplate = (DataTemplate)owner.FindResource("MoldedCaseTemplate");
                    break;
                case SCREENS.SETTINGS:
                    dataTemplate = (DataTemplate)owner.FindResource("SettingsScreenTemplate");
                    break;

                case SCREENS.TIMING_SCREEN:
                    // The active element picks among four timing templates. Any element other than
                    // long time, short time and instant gets the ground template.
                    switch (g.ActiveElement)
                    {
                        case ELEMENTS.LONG_TIME:
                            dataTemplate = (DataTemplate)owner.FindResource("TimingScreenTemplateLt");
                            break;
                        case ELEMENTS.SHORT_TIME:
                            dataTemplate = (DataTemplate)owner.FindResource("TimingScreenTemplateSt");
                            break;
                        case ELEMENTS.INSTANT:
                            dataTemplate = (DataTemplate)owner.FindResource("TimingScreenTemplateInst");
                            break;
                        default:
                            dataTemplate = (DataTemplate)owner.FindResource("TimingScreenTemplateGround");
                            break;
                    }
                    break;
                case SCREENS.HW_TESTING:
                    dataTemplate = (DataTemplate)owner.FindResource("HardwareTestingScreenTemplate");
                    break;

                // Any other screen value gets whatever the base selector returns.
                default:
                    dataTemplate = base.SelectTemplate(item, container);
                    break;
            }
            return dataTemplate;
        }
    }
}
