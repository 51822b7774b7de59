/*
 * Holds one display of a room: an id, a type, a flat list of name/value parameter elements,
 * subregions and controller inputs. Named settings such as title, size and ports are read through
 * GetParamValue, which every typed getter calls and which returns an empty string instead of null.
 * SetParamValue writes into the same list. CreateDefault builds a display with a full default
 * parameter set, so the getters return real values on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Quavezo.Core
{
    [Serializable]
    [XmlRoot(ElementName = "display")]
    public class DisplayXml
    {
        /// <summary>
        /// Held as a constant because CreateDefault and GetQuavezoLensPort must use the same
        /// parameter name.
        /// </summary>
        public const string QUAVEZO_LENS_PORT = "quavezo-lens-port";

        /// <summary>
        /// Starts as null on a new instance. GetParamValue and SetParamValue both accept that.
        /// </summary>
        private List<ParameterXml> _parameters;

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlElement("parameter")]
        public List<ParameterXml> Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        [XmlElement("subregion")]
        public List<SubregionXml> Subregions { get; set; }

        [XmlElement("controller-inputs")]
        public ControllerInputsXml ControllerInputs { get; set; }

        /// <summary>
        /// Returns the value of the first parameter whose name matches exactly and
        /// case-sensitively. It returns "" when Parameters is null, when no name matches, or when
        /// the match has a null value. For example, "size" on the CreateDefault display gives
        /// "1920x1080", and an unknown name gives "".
        /// </summary>
        public string GetParamValue(string name)
        {
            var paramValue = Parameters?.FirstOrDefault(p => p.Name == name)?.Value;
            return paramValue ?? "";
        }

        /// <summary>
        /// Overwrites the first parameter with that name, or appends a new one at the end if none
        /// has it. When Parameters is null the call does nothing, because this method never creates
        /// the list. Later entries with the same name are left as they were.
        /// </summary>
        public void SetParamValue(string name, string value)
        {
            if (Parameters != null)
            {
                var param = Parameters.FirstOrDefault(p => p.Name == name);
                if (param == null)
                {
                    param = new ParameterXml { Name = name, Value = value };
                    Parameters.Add(param);
                }
                else
                {
                    param.Value = value;
                }
            }
        }

        /// <summary>
        /// Each getter below passes one fixed parameter name to GetParamValue, so it returns ""
        /// when that setting is absent.
        /// </summary>
        public string GetTitle()
        {
            return GetParamValue("title");
        }

        public string GetSize()
        {
            return GetParamValue("size");
        }

        public string GetDesignerSize()
        {
            return GetParamValue("designer-size");
        }

        public string GetDesignerPosition()
        {
            return GetParamValue("designer-position");
        }

        public string GetAjvncServerPort()
        {
            return GetParamValue("ajvnc-server-port");
        }

        public string GetControlServerPort()
        {
            return GetParamValue("control-server-port");
        }

        public string GetQuavezoLensPort()
        {
            return GetParamValue(QUAVEZO_LENS_PORT);
        }

        /// <summary>
        /// Builds display "1" of type active-display with each named setting filled in. Sizes and
        /// positions are WIDTHxHEIGHT strings. Because lookups take the first match, a name listed
        /// more than once resolves to its first entry.
        /// </summary>
        public static DisplayXml CreateDefault()
        {
            return new DisplayXml
            {
                Id = "1",
                Type = "active-display",
                _parameters = new List<ParameterXml>
                {
                    new ParameterXml {Name = "title", Value = "Display 1"},
                    new ParameterXml {Name = "size", Value = "1920x1080"},
                    new ParameterXml {Name = "designer-size", Value = "1920x1080"},
                    new ParameterXml {Name = "designer-position", Value = "10x10"},
                    new ParameterXml {Name = "ajvnc-server-port", Value = "8086"},
                    new ParameterXml {Name = "control-server-port", Value = "8087"},
                    new ParameterXml {Name = QUAVEZO_LENS_PORT, Value = "5901"},
                    new ParameterXml {Name = "cubes", Value = "3x2"},
                    new ParameterXml {Name = "cube-acpect", Value = "16:9"},
                    new ParameterXml {Name = "cube-acpect", Value = "16:9"},
                    new ParameterXml {Name = "grid-spacing", Value = "1"},
                    new ParameterXml {Name = "draw-points-max-count", Value = "5"},
                    new ParameterXml {Name = "auto-repo", Value = "true"}
                }
            };
        }
    }
}
