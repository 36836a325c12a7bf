namespace dranetix.ViewModels
{
    public class TopMenuViewModel : ViewModelBase
    {
        private string headerText = "";

        /// <summary>
        /// The title of the page shown.
        /// </summary>
        public string HeaderText
        {
            get => headerText;
            set => SetProperty(ref headerText, value);
        }
    }
}
