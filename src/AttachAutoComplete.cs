/*
 * Builds the client-side options literal for an autocomplete control, as text with JavaScript
 * object syntax. The constructor copies moniker, property and display from the config. It also
 * collects the index names flagged as self-reference or multiple, and any custom settings
 * (minChars, url). GetJSON wraps these around the output of GetInputs, which serialises the input
 * map. In that map, self-reference keys become empty strings, searchable controls become id
 * objects (wrapped as input/output when the key is flagged multiple), and other values become
 * quoted strings. ControlClientId is read when GetJSON runs, so changing it after construction
 * still takes effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived.IndexSearch;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
   {
   public class AttachAutoComplete
      {
      private BaseComponentConfigElement _config;
      private IDictionary<string, object> _inputs;
      private bool _isCodeDef = false;

      /// <summary>
      /// Filled only when config.Indexes is not null; otherwise these lists stay empty, and
      /// GetInputs then treats no key as self-reference or multiple.
      /// </summary>
      List<string> _selfRefs = new List<string>();
      List<string> _multiple = new List<string>();
      List<string> _customSettings = new List<string>();

      private string _moniker;
      private string _property;
      private string _display;

      public AttachAutoComplete(string id, BaseComponentConfigElement config, bool isCodeDef)
         : this(id, config, isCodeDef, null) {}

      public AttachAutoComplete(string id, BaseComponentConfigElement config, bool isCodeDef, IDictionary<string, object> inputs)
         {
         CommandOnView = false;
         ControlClientId = id;
         _config = config;

         _inputs = inputs;

         _isCodeDef = isCodeDef;

         _moniker = _config.Moniker;
         _property = _config.Property;
         _display = _config.Display;

         if (_config.Indexes != null)
            {
            _selfRefs.AddRange(_config.Indexes.GetSpecificIndexBehaviors(IndexToAutoCompletePropertyBehavior.SelfReference));
            _multiple.AddRange(_config.Indexes.GetSpecificIndexBehaviors(IndexToAutoCompletePropertyBehavior.Multiple));
            }

         // Zero or a negative MinChars adds nothing, leaving the client default; MinChars 3 yields
         // the entry minChars:3.
         if (config.MinChars > 0)
            _customSettings.Add(string.Format("minChars:{0}", config.MinChars));

         // The URL is placed inside single quotes as given, with no escaping.
         if (!string.IsNullOrEmpty(config.ServiceUrl))
            _customSettings.Add(string.Format("url:'{0}'", config.ServiceUrl));

         }

      public bool CommandOnView { get; set; }

      public string ControlClientId { get; set; }

      #region ScriptDescriptor

      public string GetJSON()
         {
         string inputString = GetInputs();
         // Format argument 0 is an unused empty string, so the placeholders start at {1}, and
         // doubled braces emit literal braces. With id ac1, moniker M, property P, display D, no
         // inputs and no settings, the result is {id:'ac1',options:{moniker:'M', property:'P',
         // display:'D', IsCodeDefinition: false   } }.
         string construct = string.Format("{{id:'{1}',options:{{moniker:'{2}', property:'{3}', display:'{4}', IsCodeDefinition: {5} {6} {7} }} }}",
                                    "",
                                    ControlClientId,
                                    _moniker,
                                    _property,
                                    _display,
                                    _isCodeDef.ToString().ToLower(),
                                    string.IsNullOrEmpty(inputString) ? string.Empty : ", inputs: {" + inputString + "}",
                                    _customSettings.Count > 0 ? "," + string.Join(",", _customSettings.ToArray()) : string.Empty
                                    );
         return construct;
         }

      private string GetInputs()
         {
         var jsonStrings = new StringBuilder();
         var inputs = new List<string>();

         // With no inputs supplied, every self-reference index except the control's own property
         // becomes an empty entry. For self-references A and P with property P, the result is
         // 'A':''.
         if (_inputs == null || _inputs.Count == 0)
            {
            if (_selfRefs != null)
               {
               foreach (var _selfRef in _selfRefs)
                  {
                  if (_selfRef == _property)
                     continue;

                  inputs.Add(string.Format("'{0}':''", _selfRef));
                  }
               }
            }
         else
            {
            foreach (var input in _inputs)
               {
               // A supplied key that is also a self-reference is sent empty whatever its value.
               // Unlike the branch above, the own-property exclusion does not apply here.
               if (_selfRefs.Contains(input.Key))
                  {                    
                  inputs.Add(string.Format("'{0}':''", input.Key)); //Don't send dependency to server
                  continue;
                  }

               var searchableControl = input.Value as ISearchableControl;

               var cleanString = string.Empty;

               if (searchableControl != null)
                  {
                  var isMultipleInput = false;

                  var constructStringBuilder = new StringBuilder();

                  // For a key flagged multiple, the id object is nested as the output: {input:'',
                  // output: {id: 'x'}}.
                  if (_multiple.Contains(input.Key))
                     {
                     isMultipleInput = true;

                     constructStringBuilder.Append("{input:'', output: ");
                     }

                  constructStringBuilder.AppendFormat("{{id: '{0}'}}",searchableControl.ClientID);

                  if (isMultipleInput)
                     {
                     constructStringBuilder.Append("}");
                     }

                  cleanString = constructStringBuilder.ToString();
                  }
               else
                  {
                  // Convert.ToString turns null into an empty string, giving ''. Apostrophes
                  // become &apos; so the value cannot close the single-quoted literal early.
                  cleanString = "'" + Convert.ToString(input.Value).Replace("'", "&apos;") + "'";
                  }

               inputs.Add(string.Format("'{0}': {1}", input.Key, cleanString));
               }
            }

         // Entries are comma-joined. An empty list yields an empty string, which GetJSON takes to
         // mean there is no inputs member.
         jsonStrings.Append(string.Join(",", inputs.ToArray()));

         return jsonStrings.ToString();
         }

      #endregion
      }
   }
