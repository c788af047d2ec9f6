/*
 * A Progress<T> that also keeps the latest reported value and a free-form status object. It raises
 * PropertyChanged for each so that WPF bindings can display them.
 */
using System;
using System.ComponentModel;

namespace BelveTor.Common.WPF
{
    public class ProgressVM<T> : Progress<T>, INotifyPropertyChanged
    {
        private T _lastReportedProgress;

        private object _CurrentStatus;
        public event PropertyChangedEventHandler PropertyChanged;

        public ProgressVM()
        {
        }

        public ProgressVM(System.Action<T> handler) : base(handler)
        {
        }

        public T LastReportedProgress
        {
            get { return _lastReportedProgress; }
        }

        public object CurrentStatus
        {
            get { return _CurrentStatus; }
            set
            {
                // This is a reference comparison on object, so an equal value boxed as a new
                // instance still counts as a change.
                if (_CurrentStatus != value)
                {
                    _CurrentStatus = value;
                    PropertyChangedEventHandler handler = PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("CurrentStatus"));
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the reporting thread. base.OnReport posts the handler and ProgressChanged to the
        /// captured SynchronizationContext, while PropertyChanged is raised here directly.
        /// </summary>
        protected override void OnReport(T value)
        {
            _lastReportedProgress = value;
            base.OnReport(value);

            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs("LastReportedProgress"));
        }

        /// <summary>
        /// Exposes the explicit IProgress&lt;T&gt;.Report as a public method.
        /// </summary>
        public void Report(T value)
        {
            ((IProgress<T>) this).Report(value);
        }
    }
}
