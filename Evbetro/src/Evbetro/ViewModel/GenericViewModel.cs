using System;

namespace Evbetro.ViewModel
{
    /// <summary>
    /// View model generico
    /// </summary>
    public class GenericViewModel
    {

        /// <summary>
        /// Evento per il close della WIndow
        /// </summary>
        public event EventHandler RequestClose;

        #region WindowCloseEnable
        public const string WindowCloseEnablePropertyName = "WindowCloseEnable";

        /// <summary>
        /// WindowCloseEnable
        /// </summary>
        /// <remarks>
        /// Per settare un valore utilizzare il metodo <see cref="WindowCloseEnable"/>
        /// </remarks>
        public bool WindowCloseEnable
        {
            get
            {
                return _windowCloseEnable;
            }
            // Only derived classes can block closing. It starts true, so WindowClose raises the
            // event until a subclass sets it false.
            protected set
            {
                if (_windowCloseEnable == value)
                    return;

                _windowCloseEnable = value;
            }
        }
        private bool _windowCloseEnable = true;
        #endregion WindowCloseEnable


        #region WindowTitle
        public const string WindowTitlePropertyName = "WindowTitle";

        /// <summary>
        /// WindowTitle
        /// </summary>
        /// <remarks>
        /// Per settare un valore utilizzare il metodo <see cref="WindowTitle"/>
        /// </remarks>
        public string WindowTitle
        {
            get
            {
                return _windowTitle;
            }
            set
            {
                if (_windowTitle == value)
                    return;

                _windowTitle = value;
            }
        }
        private string _windowTitle = "";
        #endregion WindowTitle
        

        /// <summary>
        /// Windows close del custom window
        /// </summary>
        protected virtual void WindowClose()
        {
            // RequestClose is raised only when a handler is attached and WindowCloseEnable is
            // true. The event args passed are null, so handlers must not read them.
            if(RequestClose != null && WindowCloseEnable)
                RequestClose(this, null);
        }
    }
}
