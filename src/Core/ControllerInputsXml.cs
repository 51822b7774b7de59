/*
 * Wraps a controller-inputs element. Each repeated controller-input child becomes one list item,
 * and the list starts empty so callers can add without a null check.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "controller-inputs")]
    public class ControllerInputsXml
    {
        [XmlElement("controller-input")]
        public List<ControllerInputXml> ControllerInputs { get; set; } = new List<ControllerInputXml>();
    }
}
