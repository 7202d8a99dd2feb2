namespace DraviDor.Controllers.Dialogs
{
    using DraviDor.Model;

    /// <summary>
    /// One export format in the setup list, shown by its description.
    /// </summary>
    public class VideoTypeViewModel
    {
        private string description;

        public VideoTypeViewModel(ExportVideoFormat videoType, string description)
        {
            VideoType = videoType;
            this.description = description;
        }

        public ExportVideoFormat VideoType { get; private set; }

        public override string ToString()
        {
            return description;
        }
    }
}
