using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RUIANSearchAddin.Models;
using RUIANSearchAddin.Messages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.ObjectModel;
using System.IO;

namespace RUIANSearchAddin
{
    /// <summary>
    /// Creates and binds all variables and commands that are to be used in the AddIn's WPF UserControl i.e. the VIEW  
    /// </summary>
    public class AddinViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// This path is relative and not combined with the assembly folder here, so how it resolves
        /// depends on AddInConfigModel.
        /// </summary>
        const string CONFIGFILEPATH = @"config\config.json";
        AddInConfigModel _mainConfigModel;

        private List<FtsResultModel> searchResults;
        private string textToSearch;
        private FtsResultModel selectedFtsResult;
        private bool isContextMenuEnabled;

        #region Properties

        #region Public

        #region Search results

        /// <summary>
        /// Sets and gets found locations that are found by search function.
        /// </summary>
        public List<FtsResultModel> SearchResults
        {
            get { return searchResults; }
            set
            {
                searchResults = value;
                NotifyPropertyChanged("SearchResults");
            }
        }

        #endregion

        #region Search text

        /// <summary>
        /// Sets and gets the text that is input in the textbox used to query FTS table.
        /// </summary>
        public string TextToSearch
        {
            get { return textToSearch; }
            set
            {
                textToSearch = value;
                NotifyPropertyChanged("TextToSearch");
            }
        }

        #endregion

        #region Selected results on results list
        /// <summary>
        /// Keep track of selected location in search results. This is used in location zoom controls.
        /// </summary>
        public FtsResultModel SelectedFtsResult
        {
            get { return selectedFtsResult; }
            set
            {
                selectedFtsResult = value;
                NotifyPropertyChanged("SelectedFtsResult");
            }
        }
        #endregion

        #region Is context menu visible or hidden

        /// <summary>
        /// Set and tracks whether the context menu on result's items is visible or hidden
        /// </summary>
        public bool IsContextMenuEnabled
        {
            get { return isContextMenuEnabled; }
            set
            {
                isContextMenuEnabled = value;
                NotifyPropertyChanged("IsContextMenuEnabled");
            }
        }

        #endregion

        #region Is AddIn Dockable Window User Control enabled
        private bool isDockWinEnabled;

        public bool IsDockWinEnabled
        {
            get { return isDockWinEnabled; }
            set
            {
                isDockWinEnabled = value;
                NotifyPropertyChanged("IsDockWinEnabled");
            }
        }
        #endregion

        #endregion

        #region Private and internal
        /// <summary>
        /// Set and gets the definitions of FTS datasets that should be used.
        /// </summary>
        public ObservableCollection<FtsDefinitionModel> FtsDefinitions { get; set; }
        
        /// <summary>
        /// Gets context menu item for Search Results. If change items in contextmenu only GenerateContextMenu()-function should be edited. 
        /// </summary>
        public ObservableCollection<ContextMenuItemViewModel> ContextMenuItems { get; set; }

        /// <summary>
        /// AddIn's MapModel object including all functions for search and zoom.
        /// </summary>
        MapModel Map { get; set; }



        #endregion

        public string GoToUrlLabel { get; set; }

        public FtsDefinitionModel CurrentFtsDefinition { get; set; }

        #endregion //Properties

        #region Bound Commands

        public ICommand SearchTextBoxKeyUpCommand
        {
            get;
            private set;
        }

        public ICommand ResultsListBoxKeyUpCommand
        {
            get;
            private set;
        }

        public ICommand SuggestCommand
        {
            get;
            private set;
        }

        public ICommand SetFtsDatasetCommand
        {
            get;
            private set;
        }

        public ICommand GenerateContextMenuCommand
        {
            get;
            set;
        }

        public ICommand PanToFeatureCommand
        {
            get;
            set;
        }

        public ICommand PanAndSelectFeatureCommand
        {
            get;
            set;
        }

        public ICommand ZoomToFeatureCommand
        {
            get;
            set;
        }

        public ICommand ZoomAndSelectFeatureCommand
        {
            get;
            set;
        }

        public ICommand GoToUrlCommand
        {
            get;
            set;
        }


        public ICommand DoubleClickFeatureCommand
        {
            get;
            set;
        }


        #endregion //Bound Commands

        #region Constructor

        public AddinViewModel()
        {
            try
            {
                this._mainConfigModel = new AddInConfigModel(CONFIGFILEPATH);

                SearchTextBoxKeyUpCommand = new GalaSoft.MvvmLight.Command.RelayCommand<KeyEventArgs>(SearchTextBoxKeyUpHandler);
                ResultsListBoxKeyUpCommand = new GalaSoft.MvvmLight.Command.RelayCommand<KeyEventArgs>(ResultsListBoxKeyUpHandler);
                SetFtsDatasetCommand = new GalaSoft.MvvmLight.Command.RelayCommand<string>(SetFtsDataset);

                ContextMenuItems = new ObservableCollection<ContextMenuItemViewModel>();
                GenerateContextMenuCommand = new RelayCommand(GenerateContextMenu);

                PanToFeatureCommand = new RelayCommand(PanToFeature);
                PanAndSelectFeatureCommand = new RelayCommand(PanAndSelectFeature);
                ZoomToFeatureCommand = new RelayCommand(ZoomToFeature);
                ZoomAndSelectFeatureCommand = new RelayCommand(ZoomAndSelectFeature);

                GoToUrlCommand = new RelayCommand(GoToUrl);

                // This must run after the four map commands are created, because it returns one of
                // those command instances and they would still be null before.
                DoubleClickFeatureCommand = GetDoubleClickCommand();

                Map = new MapModel();

                // zinicializuju datove sady FTS, s kterymi se bude queryovat
                FtsDefinitions = new ObservableCollection<FtsDefinitionModel>();

                foreach (FtsDefinitionConfig ftsDef in _mainConfigModel.Config.FtsDefinitions)
                {
                    // Definitions that fail to initialise come back as null and are skipped, so
                    // one bad entry does not stop the others from loading.
                    FtsDefinitionModel ftsDefModel = FtsDefinitionModel.TrySetFtsDefinition(ftsDef);

                    if (ftsDefModel != null)
                        FtsDefinitions.Add(ftsDefModel);
                }

                // pokud se podari inicialiyovat aspon jeden FTS Dataset, nastavim ho jako aktivni
                if (FtsDefinitions.Count > 0)
                {
                    // The first definition that loads becomes active; if none load, Search reports
                    // that nothing is set.
                    CurrentFtsDefinition = FtsDefinitions[0];
                    FtsDefinitions[0].IsActive = true;
                }

                // povolim dokovatelne okno
                IsDockWinEnabled = true;
            }
            catch (Exception ex)
            {
                // This sets the field without NotifyPropertyChanged, so the binding is not told
                // about the change.
                isDockWinEnabled = false;
                Messenger.Default.Send<UserMessage>(new UserMessage(string.Format("Při inicializaci doplňku došlo k chybě: {0}", ex.ToString()), ex.ToString(), UserMessageType.Error));
            }
        }

        #endregion

        #region Bound Commands Methods

        /// <summary>
        /// Marks exactly the definition whose FtsName matches as active and the rest inactive; an
        /// unknown name deactivates all of them but leaves CurrentFtsDefinition unchanged.
        /// </summary>
        private void SetFtsDataset(string ftsDatasetName)
        {
            // iterace projde vsechny FTS definice a vybere tu, ktera se shoduje s parametrem. ta pak bude pouzita pro hledani
            foreach (FtsDefinitionModel ftsDef in FtsDefinitions)
            {
                if (ftsDef.FtsName == ftsDatasetName)
                {
                    ftsDef.IsActive = true;                    
                    CurrentFtsDefinition = ftsDef;

                    // shodim vysledky hledani a hledany text
                    SearchResults = null;
                    TextToSearch = string.Empty;
                }
                else
                {
                    ftsDef.IsActive = false;
                }
            }
           
        }

        public void GenerateContextMenu()
        {
            // An OidValue of "-1" marks a result row that has no feature, so no map actions are
            // offered for it.
            if (SelectedFtsResult != null && SelectedFtsResult.OidValue != "-1")
            {
                IsContextMenuEnabled = true;
                string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                ContextMenuItems.Clear();
                ContextMenuItems.Add(new ContextMenuItemViewModel("Posunout na prvek", Path.Combine(assemblyFolder, @"Images\PanToolSmall16.png"), PanToFeatureCommand));
                ContextMenuItems.Add(new ContextMenuItemViewModel("Posunout na prvek a vybrat", Path.Combine(assemblyFolder, @"Images\SelectionPanToSelected16.png"), PanAndSelectFeatureCommand));
                ContextMenuItems.Add(new ContextMenuItemViewModel("Přiblížit na prvek", Path.Combine(assemblyFolder, @"Images\ZoomInToolSmall16.png"), ZoomToFeatureCommand));
                ContextMenuItems.Add(new ContextMenuItemViewModel("Přiblížit na prvek a vybrat", Path.Combine(assemblyFolder, @"Images\SelectionZoomToSelected16.png"), ZoomAndSelectFeatureCommand));
                // The web link item appears only when the result's definition has a URL template.
                if (!string.IsNullOrEmpty(SelectedFtsResult.FtsDatasetDefinition.GoToUrl))
                    ContextMenuItems.Add(new ContextMenuItemViewModel(SelectedFtsResult.FtsDatasetDefinition.GoToUrlLabel, Path.Combine(assemblyFolder, @"Images\GenericInformation_B_16.png"), GoToUrlCommand));

            }
            else
            {
                IsContextMenuEnabled = false;
            }
        }

        public void GoToUrl()
        {
            try
            {
                // GoToUrl is a format string whose {0} receives the result's IdValue before it is
                // opened with the default handler.
                Process.Start(string.Format(SelectedFtsResult.FtsDatasetDefinition.GoToUrl, SelectedFtsResult.IdValue));
            }
            catch (Exception ex)
            {
                Messenger.Default.Send<UserMessage>(new UserMessage(string.Format("Při otevírání URL {0} došlo k chybě.", SelectedFtsResult.FtsDatasetDefinition.GoToUrl), ex.ToString(), UserMessageType.Info));
            }
        }

        /// <summary>
        /// Sets SelectedFtsResult object's value when item in listview's item and opened ContextMenu
        /// </summary>
        /// <param name="selectedFtsResult"></param>
        private void SetSelectedFtsResult(FtsResultModel selectedFtsResult)
        {
            SelectedFtsResult = selectedFtsResult;
        }

        #region Keyup Handlers
        private void SearchTextBoxKeyUpHandler(KeyEventArgs e)
        {
            // pokud se stisklo down a je neco ve vysledcich, pak priradim prvni prvek seznamu a prehodim focus na seznam
            if (e.Key == Key.Down && SearchResults != null && SearchResults.Count > 0)
            {
                Messenger.Default.Send<FocusMessage>(new FocusMessage(FocusElement.ResultsListBox));

                // The first result is selected only after focus moves to the list, so the list
                // receives the selection with focus already on it.
                SelectedFtsResult = SearchResults[0];
            }
            else // pokud obsluha pise do textboxu, provedu tzv. auto find na pozadi
            {
                // The timer is created once and restarted on every key press, so a search runs
                // about one second after the last key press, at SystemIdle priority.
                if (_dispTimer == null)
                {
                    _dispTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.SystemIdle);
                    _dispTimer.Interval = TimeSpan.FromSeconds(1);
                    _dispTimer.Tick += DispTimerTick;
                }
                _dispTimer.Start();
            }
            
        }
        private void ResultsListBoxKeyUpHandler(KeyEventArgs e)
        {
            // pokud je vybrano na seznamu, zpracuju klik na enter jako defaultni double klik
            if (SelectedFtsResult != null && (e.Key == Key.Enter || e.Key == Key.Return))
            {
                // This branch logic must stay in step with GetDoubleClickCommand so that Enter and
                // double-click do the same thing; any unknown value falls back to pan.
                if(string.IsNullOrEmpty(_mainConfigModel.Config.ResDoubleClick))
                    PanToFeature();
                else if(_mainConfigModel.Config.ResDoubleClick == "panFlash")
                    PanToFeature();               
                else if (_mainConfigModel.Config.ResDoubleClick == "panSelect")
                    PanAndSelectFeature();
                else if(_mainConfigModel.Config.ResDoubleClick == "zoomFlash")
                    ZoomToFeature();
                else if(_mainConfigModel.Config.ResDoubleClick == "zoomSelect")
                    ZoomAndSelectFeature();
                else
                    PanToFeature();
            }
            // pokud obsluha stiskla key up a je aktivni prvni prvek, focus se prehodi zpatky do search textbox
            else if (SelectedFtsResult != null && SelectedFtsResult.OidValue == SearchResults[0].OidValue && e.Key == Key.Up)
            {
                SelectedFtsResult = null;
                Messenger.Default.Send<FocusMessage>(new FocusMessage(FocusElement.SearchTextBox));
            }
        }
        #endregion

        #region Auto find
        DispatcherTimer _dispTimer;
        /// <summary>
        /// Stopping the timer after the search makes it fire once per pause in typing rather than
        /// every second.
        /// </summary>
        private void DispTimerTick(object sender, System.EventArgs e)
        {
            Search();
            _dispTimer.Stop();
        }

        /// <summary>
        /// Searches in FTS table, gets results and return them in Results list.
        /// </summary>
        private void Search()
        {
            if (CurrentFtsDefinition != null)
            {
                // MinChars and MaxLocations are passed from the active definition, so each table
                // can set its own threshold and limit.
                SearchResults = Helpers.FtsHelper.Search(TextToSearch, CurrentFtsDefinition, CurrentFtsDefinition.MinChars, CurrentFtsDefinition.MaxLocations);
            }
            else
                Messenger.Default.Send<UserMessage>(new UserMessage("Nastavte, co se má hledat.", "", UserMessageType.Info));

        }
        #endregion

        #region Zoom Locations
        /// <summary>
        /// Moves the map to the selected location and flashes it.
        /// </summary>
        private void PanToFeature()
        {
            if (SelectedFtsResult != null)
            {
                if (SelectedFtsResult.OidValue != "-1")
                {
                    ESRI.ArcGIS.Geometry.IGeometry geom = SelectedFtsResult.GetMapResultGeometry();

                    // The last argument is -1 for pan and 1000 for zoom; the boolean is true only
                    // for the variants that do not select the feature.
                    Map.PanZoomFlashToFeature(geom, true, -1);
                }
            }
        }


        private void PanAndSelectFeature()
        {
            if (SelectedFtsResult != null)
            {
                if (SelectedFtsResult != null && SelectedFtsResult.OidValue != "-1")
                {
                    ESRI.ArcGIS.Geometry.IGeometry geom = SelectedFtsResult.GetMapResultGeometry();

                    // The feature is selected before the map moves, so it is already selected when
                    // the pan and flash happen.
                    Map.SelectFeatureInMapResultsLayer(SelectedFtsResult);
                    Map.PanZoomFlashToFeature(geom, false, -1);
                }
            }
        }

        /// <summary>
        /// Zooms the map to the selected location and flashes it. 
        /// </summary>
        private void ZoomToFeature()
        {
            if (SelectedFtsResult != null && SelectedFtsResult.OidValue != "-1")
            {
                ESRI.ArcGIS.Geometry.IGeometry geom = SelectedFtsResult.GetMapResultGeometry();

                Map.PanZoomFlashToFeature(geom, true, 1000);
            }
        }

        private void ZoomAndSelectFeature()
        {
            if (SelectedFtsResult != null && SelectedFtsResult.OidValue != "-1")
            {
                ESRI.ArcGIS.Geometry.IGeometry geom = SelectedFtsResult.GetMapResultGeometry();

                Map.SelectFeatureInMapResultsLayer(SelectedFtsResult);
                Map.PanZoomFlashToFeature(geom, false, 1000);
            }
        }

        /// <summary>
        /// Nastavi udalost double kliku na prvek podle nastaveni v konfiguraci.
        /// </summary>
        /// <returns></returns>
        private ICommand GetDoubleClickCommand()
        {
            if (string.IsNullOrEmpty(_mainConfigModel.Config.ResDoubleClick))
                return PanToFeatureCommand;

            switch(_mainConfigModel.Config.ResDoubleClick)
            {
                case "panFlash":
                    return PanToFeatureCommand;
                case "panSelect":
                    return PanAndSelectFeatureCommand;
                case "zoomFlash":
                    return ZoomToFeatureCommand;
                case "zoomSelect":
                    return ZoomAndSelectFeatureCommand;
                default:
                    return PanToFeatureCommand;
            }
        }



        #endregion

        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Forces binded property to update
        /// </summary>
        /// <param name="info">Binded property that should be updated.</param>
        private void NotifyPropertyChanged(String info)
        {
            // The handler is checked for null because the event is raised while nothing may be
            // subscribed yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
