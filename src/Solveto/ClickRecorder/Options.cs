namespace Solveto.ClickRecorder
{
    /// <summary>
    /// キャプチャ開始時の動作
    /// </summary>
    public enum CaptureStartAction
    {
        None,
        Minimize,
        Hide
    }

    /// <summary>
    /// 画像保存フォルダの決め方
    /// </summary>
    public enum ImageDirectoryMethod
    {
        Windows,
        Document,
        User,
        None
    }

    /// <summary>
    /// 画像の番号付け規則
    /// </summary>
    public enum ImageNumberingRule
    {
        AutoReset,
        Increment
    }
}
