// Stand-in of TextMesh Pro (not the package itself), written for this project's scripts: text holders.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string s = "";
        public virtual string text { get => s; set => s = value ?? ""; }
    }

    /// <summary>UI text holder.</summary>
    public class TextMeshProUGUI : TMP_Text { }
}
