/*
 * Plain enumerations for dialogs, editor tabs, screens, aspect ratios, registration, transitions,
 * titles, frame quality, fills, drawing and mask tools, capture transforms, color picking and
 * export formats. Apart from ExportVideoFormat, members take implicit values from zero in
 * declaration order, so each enum's first member is its default.
 */
namespace DraviDor.Model
{
    /// <summary>
    /// None is zero, so an unset ModalDialog field reads as None.
    /// </summary>
    public enum ModalDialog
    {
        None, 
        NotInTrial, 
        About, 
        Registration, 
        CheckForUpdates, 
        ProjectSettings,
        Export, 
        Timelapse, 
        Share,
        Import, 
        SaveFail,
        ProjectOpenFail, 
        UserSettings,
    }
    public enum EditorTab
    {
        Capture, 
        Timeline,
        Audio, 
        Context
    }
    public enum AppScreenType
    {
        Projects,
        Clips,
        EditClip,
    }
    public enum AspectRatio
    {
        Wide,
        Standard,
        Cinema
    }
    public enum RegistrationState
    {
        Registered,
        TrialExpired,
        InTrial,
    }
    public enum TransitionType 
    {
        None, 
        Crossfade,
        WipeLeftToRight,
        WipeRightToLeft,
    }
    public enum TitlesClipType
    {
        ScrollUp,
        Centered,
        Subtitles,
    }
    public enum FrameQuality
    {
        Raw,
        Preview,
        Thumb,
    }
    public enum FillType
    {
        None, 
        Color, 
        Image,
    }
    public enum DrawingMode
    {
        Select, 
        VertexEdit,
        Ellipse, 
        Rectangle, 
        Polygon, 
        Freehand, 
        Text,
    }
    public enum CaptureFeedTransform
    {
        None,
        FlipHorizontal,
        FlipVertical,
        Rotate180
    }
    public enum ColorPickType
    {
        Composited,
        StopMotion,
    }
    /// <summary>
    /// Values are explicit and listed in reverse, so Asf is 0 and is default(ExportVideoFormat),
    /// and reordering these lines leaves stored or cast integers unchanged.
    /// </summary>
    public enum ExportVideoFormat
    {
        UncompressedAvi = 2, 
        DvAvi = 1,
        Asf = 0,
    }
    public enum MaskEditTool
    {
        Select, 
        Vertex,
        Polygon,
    }
}
