using System;
using System.Windows.Input;

namespace RUIANSearchAddin
{
    /// <summary>
    /// A context menu entry pairing a label and icon path with the command run when it is chosen;
    /// holds no state beyond these three values.
    /// </summary>
    public class ContextMenuItemViewModel
    {
        #region Private fields

        /// <summary>
        /// Název prvku 
        /// </summary>
        private string _displayName;

        /// <summary>
        /// Cesta k ikoně prvku
        /// </summary>
        private String _iconPath;

        /// <summary>
        /// Příkaz vykonávaný při provedení prvku
        /// </summary>
        private ICommand _command;

        #endregion


        #region Accessors

        /// <summary>
        /// Název prvku
        /// </summary>
        public String DisplayName {
            get{ return _displayName; }
            set{ _displayName = value; }
        }

        /// <summary>
        /// Cesta k ikoně prvku
        /// </summary>
        public String IconPath {
            get{ return _iconPath; }
            set{ _iconPath = value; } 
        }

        /// <summary>
        /// Příkaz vykonávaný v rámci prvku
        /// </summary>
        public ICommand Command {
            get { return _command; }
            set { _command = value; }
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Values are stored as given; a null command leaves the item with nothing to run.
        /// </summary>
        public ContextMenuItemViewModel(String displayName, String iconPath, ICommand command)
        {
            DisplayName = displayName;
            IconPath = iconPath;
            Command = command;
        }

        #endregion
    }
}
