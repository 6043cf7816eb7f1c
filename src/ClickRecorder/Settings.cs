namespace ClickRecorder {
    /// <summary>
    /// Explicit values pin each member's integer, so reordering members leaves casts unaffected.
    /// </summary>
    public enum CaptureStartAction {
        None = 0,
        Minimize = 1,
        Hide = 2
    }


    public enum ImageNumberingRule {
        AutoReset = 0,
        Increment = 1
    }

    /// <summary>
    /// None is 3 here, so default(ImageDirectoryMethod) is Windows, not None.
    /// </summary>
    public enum ImageDirectoryMethod {
        Windows = 0,
        Document = 1,
        User = 2,
        None = 3
    }

}
