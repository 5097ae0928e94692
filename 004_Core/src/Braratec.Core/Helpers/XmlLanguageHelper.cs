using System.Xml.Linq;

namespace Braratec.Core.Helpers;

/// <summary>
/// 读取语言文件：
/// &lt;language&gt;&lt;item&gt;&lt;key&gt;拍照&lt;/key&gt;&lt;value&gt;Photo&lt;/value&gt;&lt;/item&gt;…&lt;/language&gt;
/// </summary>
public static class XmlLanguageHelper
{
    /// <summary>
    /// key → 翻译；文件不存在时返回 null
    /// </summary>
    public static Dictionary<string, string> Load(string path)
    {
        if (!File.Exists(path)) return null;
        var texts = new Dictionary<string, string>();
        foreach (var item in XDocument.Load(path).Root!.Elements("item"))
            texts[(string)item.Element("key")] = (string)item.Element("value");
        return texts;
    }
}
