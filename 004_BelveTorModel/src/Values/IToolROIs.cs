/*
 * Disposable list of ROI proxies for a tool, with a selection flag, a cursor event and a
 * keyboard-focus query.
 */
using System;
using System.Collections.Generic;
using BelveTor.Languages;


namespace BelveTor.Model.Values
{
    public interface IToolROIs : IDisposable
    {
        event EventHandler<ROIElementEventArgs> CursorEvent;

        bool ToolSelected { get; set; }
        List<IROIProxy> ROIProxys { get; }


        bool DoesROIHaveKeyboardFocus();
    }
}
