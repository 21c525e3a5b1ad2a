/*
 * Helpers shared by BaseScreen screens. The settings buttons confirm with mg.Confirm, then either
 * commit the edited values or roll them back. Those values live in the first DynamicXamlControl
 * found in the screen's visual tree. GetChildObjects is the recursive visual-tree search by type
 * and tag that OnApply, OnRestoreDefualts and GetTextBlockInstructions all rely on. Instruction
 * lookup copies the text of a tagged TextBlock into the instruction area of whichever screen the
 * main window currently shows. The remaining handlers switch screens through g.SetScreen.
 */
using PelneRix;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Spi4000App
{
    public partial class BaseScreen : UserControl
    {
        public string Version
        {
            get { return g.Version; }
        }

        protected bool m_bHaveResults = false;
        protected bool m_bHaveTiming = false;

        /// <summary>
        /// The TextBlock named textBlockInstructions in the screen's XAML, or null.
        /// </summary>
        public TextBlock textBlockInstructions
        {
            get { return FindName("textBlockInstructions") as TextBlock; }
        }

        protected void OnApply(object sender, RoutedEventArgs e)
        {
            if (PelneRix.mg.Confirm(Spi4000App.Properties.Resources.ConfirmSaveSettings))
            {
                // The screen must contain at least one DynamicXamlControl; with none, the [0]
                // index on the empty list throws.
                DynamicXamlControl dynamicXamlControl = GetChildObjects<DynamicXamlControl>(this)[0] as DynamicXamlControl;
                dynamicXamlControl.copyPropertiesFrom(dynamicXamlControl);
                // Copy is called on the stored company info with the pending info as argument;
                // OnRestoreDefualts makes the same call with the two swapped.
                g.Data.m_CompanyInfo.Copy(g.CompanyInfoPending);
                g.SetScreen(SCREENS.SETTINGS);
            }
        }
        protected void OnRestoreDefualts(object sender, RoutedEventArgs e)
        {
            if (PelneRix.mg.Confirm(Spi4000App.Properties.Resources.ConfirmDialogRestoreSettings))
            {
                DynamicXamlControl dynamicXamlControl = GetChildObjects<DynamicXamlControl>(this)[0] as DynamicXamlControl;
                // Each reflected property is reset to its recorded OriginalValue when there is
                // one, otherwise to the default for its type.
                foreach (DynamicVarInfoAttribute dynamicVarInfoAttribute in dynamicXamlControl.ObjectPropertyInfoArray)
                {
                    if (dynamicVarInfoAttribute.OriginalValue != null)
                    {
                        dynamicVarInfoAttribute.m_ThePropertyInfo.SetValue(dynamicXamlControl, dynamicVarInfoAttribute.OriginalValue);
                    }
                    else
                    {
                        // Activator.CreateInstance on a value type yields its zero value, for
                        // example 0 for an int property or false for a bool; reference-type
                        // properties get null instead.
                        if (dynamicVarInfoAttribute.m_ThePropertyInfo.PropertyType.IsValueType)
                        {
                            object obj = Activator.CreateInstance(dynamicVarInfoAttribute.m_ThePropertyInfo.PropertyType);
                            dynamicVarInfoAttribute.m_ThePropertyInfo.SetValue(dynamicXamlControl, obj, null);
                        }
                        else
                        {
                            dynamicVarInfoAttribute.m_ThePropertyInfo.SetValue(dynamicXamlControl, null, null);
                        }
                    }
                }
                dynamicXamlControl.copyPropertiesFrom(dynamicXamlControl);
                g.CompanyInfoPending.Copy(g.Data.m_CompanyInfo);
            }
            // This runs even when the user declines the confirmation. A sender that is not a
            // Button, or a parent that is not a Grid, passes null on, and EqualHeightRows' catch
            // swallows the resulting exception.
            EqualHeightRows((sender as Button).Parent as Grid);
        }
        /// <summary>
        /// Divides the grid's current ActualHeight evenly into fixed-pixel rows after a
        /// g.Sleep(500) pause; for example, a 600-pixel grid with 4 rows gets 150-pixel rows. With
        /// no rows the loop does nothing, and any exception is ignored.
        /// </summary>
        public void EqualHeightRows(Grid myGrid)
        {
            try
            {
                g.Sleep(500);
                RowDefinitionCollection rowdefinitioncollection = myGrid.RowDefinitions;
                double rowHeight = myGrid.ActualHeight / (double)rowdefinitioncollection.Count;
                for (int i = 0; i < rowdefinitioncollection.Count; i++)
                {
                    rowdefinitioncollection[i].Height = new GridLength(rowHeight, GridUnitType.Pixel);
                }
            }
            catch (Exception)
            {
            }

        }

        public TextBlock GetTextBlockInstructions(string sPropertyName)
        {
            TextBlock obj = null;
            // Exceptions thrown by the search or by the tag comparison are swallowed, so callers
            // get null instead of an exception.
            try
            {
                // Only the TextBlocks tagged with the property name are collected; the first is
                // returned, and none gives null.
                obj = GetChildObjects<TextBlock>(this, sPropertyName).Find((TextBlock X) => X.Tag.ToString() == sPropertyName);

            }
            catch { }
            return obj;
        }
        public void SetInstructions(string sColumnName)
        {
            TextBlock textblock;
            if ((textblock = GetTextBlockInstructions(sColumnName)) != null)
            {
                // The lookup runs on this screen, but the text goes to the screen that
                // g.Main.GetScreen() returns, which may be a different instance.
                g.Main.GetScreen().textBlockInstructions.Text = textblock.Text;
            }
        }
        /// <summary>
        /// Depth-first, in visual-tree order. A child of type T is collected and its subtree is not
        /// searched, unless its Tag is "exclude_me"; then it is skipped but its children are still
        /// searched. Any other child is searched recursively. With a nonempty TagKey, exact-type
        /// TextBlocks whose Tag differs are skipped together with their subtrees; the default empty
        /// key applies no tag filter.
        /// </summary>
        public static List<T> GetChildObjects<T>(DependencyObject obj, string TagKey = "") where T : FrameworkElement
        {
            DependencyObject child = null;
            List<T> foundChildren = new List<T>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                //Register Text Block only IF ITS TAG MATCHES THE SEARCH KEY
                if (TagKey != "" && child.GetType() == typeof(TextBlock))
                {
                    // With a TagKey, TextBlocks with a different tag or none are skipped.
                    if ((child as TextBlock).Tag == null || (child as TextBlock).Tag.ToString() != TagKey)
                    {
                        continue;
                    }
                }

                if ((child is T) && ((child as T).Tag == null || (child as T).Tag.ToString() != "exclude_me"))
                {
                    foundChildren.Add((T)child);
                }
                else
                {
                    foundChildren.AddRange(GetChildObjects<T>(child, TagKey));
                }
            }
            return foundChildren;
        }
        public void OnBreakerSettings(object sender, RoutedEventArgs e)
        {
            g.SetScreen(SCREENS.BREAKER_SETTINGS);
        }
        public void OnCustomSettings(object sender, RoutedEventArgs e)
        {
            g.SetScreen(SCREENS.SETTINGS);
        }
        public void OnCancelResults(object sender, RoutedEventArgs e)
        {
            // Declining the confirmation leaves the current screen in place.
            if (PelneRix.mg.Confirm(Spi4000App.Properties.Resources.CancelReviewSavedResult))
            {
                g.SetScreen(SCREENS.HOME_SCREEN);
            }
        }
    }
}
