/*
 * A templated control for one settings row, with a title, a description, an icon, an optional
 * checkbox and arbitrary content, each exposed as a plain dependency property. The constructor
 * sets the default style key and applies the style from Generic.xaml directly. Child elements
 * written in XAML go to Content through the ContentProperty attribute.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace eSign.Components.Controls
{
    /// <summary>
    /// Child elements written in XAML are assigned to Content.
    /// </summary>
    [ContentProperty("Content")]
    public class SettingItem : Control
    {
        public SettingItem()
        {
            // The template comes from the theme style keyed by this type; the control has no
            // visuals without it. Themes/Generic.xaml is loaded here rather than through an
            // assembly ThemeInfo attribute, which Mono cannot read without PresentationFramework
            // (it would break the resources the WS host and the updater load from this assembly).
            this.DefaultStyleKey = typeof(SettingItem);
            // Each instance loads a new ResourceDictionary. If the dictionary has no entry for
            // this type, the cast yields null and Style stays unset.
            Style = (Style)new ResourceDictionary { Source = new Uri("/eSign.Components;component/Themes/Generic.xaml", UriKind.Relative) }[typeof(SettingItem)];
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SettingItem));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(SettingItem));
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(SettingItem));
        /// <summary>
        /// Content is declared here because Control itself has no Content property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(SettingItem));
        public static readonly DependencyProperty CheckboxVisibleProperty = DependencyProperty.Register("CheckboxVisible", typeof(bool), typeof(SettingItem));
        /// <summary>
        /// IsChecked defaults to true and binds two-way by default, so a binding writes the user's
        /// toggle back to its source.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", 
            typeof(bool), typeof(SettingItem),  new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public object Icon
        {
            get { return (object)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public object Content
        {
            get { return (object)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public bool CheckboxVisible
        {
            get { return (bool)GetValue(CheckboxVisibleProperty); }
            set { SetValue(CheckboxVisibleProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

    }
}
