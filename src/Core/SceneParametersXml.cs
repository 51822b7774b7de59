/*
 * Named parameters of one scene. GetParameterValue returns the value of the first exact name
 * match, or null when nothing matches or the list is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "scene-parameters")]
    public class SceneParametersXml
    {
        [XmlElement("parameter")]
        public List<ParameterXml> Parameters { get; set; } = new List<ParameterXml>();

        public string GetParameterValue(string name)
        {
            return Parameters?.FirstOrDefault(param => param.Name == name)?.Value;
        }
    }
}
