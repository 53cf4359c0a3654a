using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Loads a design table from Resources/Tables/&lt;name&gt;: an XML list of rows of T
/// (root ArrayOf&lt;T&gt;, one element per row), keyed by each row's m_ID.
/// </summary>
public static class FileHelper
{
    public static Dictionary<uint, T> Deserialize<T>(string name)
    {
        TextAsset textAsset = Resources.Load<TextAsset>("Tables/" + name);
        XmlSerializer serializer = new XmlSerializer(typeof(List<T>));
        List<T> rows;
        using (StringReader reader = new StringReader(textAsset.text))
        {
            rows = (List<T>)serializer.Deserialize(reader);
        }

        Dictionary<uint, T> table = new Dictionary<uint, T>();
        foreach (T row in rows)
        {
            table[((BaseTable)(object)row).m_ID] = row;
        }
        return table;
    }
}
