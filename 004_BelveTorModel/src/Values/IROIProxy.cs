/*
 * Disposable ROI handle that raises cursor and property-change events. It takes mostly write-only
 * display settings (tool name, pass/fail, visibility, zoom, global visibility) and exposes its UI
 * element, availability, selection flags and keyboard focus.
 */
using System;
using System.Windows;
using BelveTor.Languages;
using BelveTor.Model.Dictionary;
using BelveTor.Model.Common;
using System.ComponentModel;

namespace BelveTor.Model.Values
{
    public interface IROIProxy : IDisposable
    {
        event EventHandler<ROIElementEventArgs> CursorEvent;
        /// <summary>
        /// PropertyChanged is declared here directly instead of by inheriting
        /// INotifyPropertyChanged.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        bool IsVisibleWithinRegion(Rect visibleRegion);

        string ToolName { set; }
        bool ToolPassFailState { set; }

        Visibility ShapeVisibility { set; }
        Visibility MonikerVisibility { set; }

        ROIAvailabilityType Availability { get; }

        bool IsToolSelected { set; get; }
        bool IsROISelected { get; set; }

        bool IsHidden { set; }

        ZoomLevels.Entry ZoomEntry { set; }
        GlobalVisibilityType GlobalVisibility { set; }
        System.Windows.UIElement UIElement { get; }

        bool IsKeyboardFocusWithin();
    }
}
