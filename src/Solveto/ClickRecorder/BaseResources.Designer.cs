namespace Solveto.ClickRecorder
{

    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class BaseResources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal BaseResources()
        {
        }

        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Solveto.ClickRecorder.BaseResources", typeof(BaseResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Clickの処理を開始として判断された間隔をウィンドウが処理しない場合は無視します。
        /// </summary>
        public static string TipClickTooFast
        {
            get
            {
                return ResourceManager.GetString("TipClickTooFast", resourceCulture);
            }
        }

        /// <summary>
        ///   メニュー項目のクリックは記録されません。 (メニュー項目のクリックコマンドを記録する場合は、ショートカットキーを使用してください。)
        /// </summary>
        public static string TipMenuClick
        {
            get
            {
                return ResourceManager.GetString("TipMenuClick", resourceCulture);
            }
        }

        /// <summary>
        ///   コマンド送信時にターゲットが閉じられました。ウィンドウ再生成時の挙動は未定義です。
        /// </summary>
        public static string TipWindowDestroyed
        {
            get
            {
                return ResourceManager.GetString("TipWindowDestroyed", resourceCulture);
            }
        }

        /// <summary>
        ///   Trial版見本
        /// </summary>
        public static string TrialWaterMark
        {
            get
            {
                return ResourceManager.GetString("TrialWaterMark", resourceCulture);
            }
        }
    }
}
