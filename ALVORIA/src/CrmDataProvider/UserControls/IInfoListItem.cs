/*
 * Describes a list item that shows a header, details text, an image, and an optional link,
 * checkbox, option and button. It raises an event when its check or option changes or when its
 * button is clicked.
 */
using System;
using System.Drawing;

namespace ALVORIA.CrmDataProvider.UserControls
{
    public interface IInfoListItem
    {
        event EventHandler OnCheckedChanged;
        event EventHandler OnOptionCheckedChanged;
        event EventHandler OnButtonClick;

        object Tag2 { get; set; }
        object Tag { get; set; }
        bool IsChecked { get; set; }
        bool LinkVisible { get; set; }
        bool ShowCheckbox { get; set; }
        string Header { get; set; }
        string Details { get; set; }
        string LinkName { get; set; }
        string LinkTarget { get; set; }
        bool ShowButton { get; set; }
        string ButtonText { get; set; }
        Image Image { get; set; }
        bool ShowOption { get; set; }
        string OptionText { get; set; }
        bool OptionChecked { get; set; }
    }
}
