namespace Solveto.Windows.Forms
{
    /// <summary>
    /// ホットキーイベントのハンドラ
    /// </summary>
    public delegate void HotKeyEventHandler(object sender, HotKeyEventArgs e);
}
