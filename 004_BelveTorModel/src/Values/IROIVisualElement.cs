/*
 * Disposable visual for an ROI with the same cursor event, tool name, pass/fail, selection, zoom
 * and UI element members as IROIProxy. It adds counter-rotation by an angle, add-icon and bold
 * flags, an explicit UpdateVisibility call and a keyboard-focus query.
 */
using System.Windows.Controls;
using System;
using System.Windows.Controls.Primitives;
using BelveTor.Languages;
using BelveTor.Model.Common;
using System.Windows;
using BelveTor.Model.Dictionary;


namespace BelveTor.Model.Values
{
    public interface IROIVisualElement : IDisposable
    {
        event EventHandler<ROIElementEventArgs> CursorEvent;
        bool IsVisibleWithinRegion(Rect visibleRegion);
        void CounterRotate(double angle);

        string ToolName { set; }
        bool ToolPassFailState { set; }

        /// <summary>
        /// Unlike IROIProxy, both visibility properties can be read back as well as set.
        /// </summary>
        Visibility ShapeVisibility { get; set; }
        Visibility MonikerVisibility { get; set; }

        bool AddIconIsVisible { get; set; }

        bool IsToolSelected { get; set; }
        bool IsROISelected { get; set; }

        bool IsBold { get; set; }

        bool IsHidden { set;  }

        ZoomLevels.Entry ZoomEntry { set; }
        void UpdateVisibility();
        System.Windows.UIElement UIElement { get; }
        GlobalVisibilityType GlobalVisibility { set; }

        bool IsFocusForKeyboard();
    }
}
