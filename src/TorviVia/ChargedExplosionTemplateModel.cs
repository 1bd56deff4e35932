/*
 * Keeps one shared table of charged explosion templates keyed by name, built from parsed JSON
 * data. ParseDefinitionsJson clears the table, turns each valid entry into a
 * ChargedExplosionDefinition and files it under the template of the same name, creating that
 * template on first use. GetTemplateByName then reads templates back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorviVia
{
    class ChargedExplosionTemplateModel
    {
        /// <summary>
        /// Singleton
        /// </summary>
        private ChargedExplosionTemplateModel()
        {
        }

        private Dictionary<string, ChargedExplosionTemplate> mTemplates = new Dictionary<string, ChargedExplosionTemplate>();

        public Dictionary<string, ChargedExplosionTemplate> Templates
        {
            get { return mTemplates; }
        }

        #region Singleton
        private static ChargedExplosionTemplateModel mInstance = null;
        /// <summary>
        /// Created on the first call and reused after that, so the table lasts as long as this one
        /// instance.
        /// </summary>
        public static ChargedExplosionTemplateModel Instance()
        {
            if (mInstance == null)
            {
                mInstance = new ChargedExplosionTemplateModel();
            }
            return mInstance;
        }
        #endregion

        /// <summary>
        /// Parse the charged explosion definitions and populate the data structures
        /// </summary>
        public void ParseDefinitionsJson(List<object> definitions)
        {
            // Clearing first makes each call replace all earlier templates rather than merge with
            // them; a null list leaves the table empty.
            mTemplates.Clear();
            object value = null;

            if (definitions != null)
            {
                foreach (object templateData in definitions)
                {
                    Dictionary<string, object> templateDict = null;
                    // Entries that are not dictionaries are skipped without error.
                    if ((templateDict = templateData as Dictionary<string, object>) != null)
                    {
                        string templateName = string.Empty;
                        // The empty string and -1 mark missing fields. An entry is kept only with
                        // a non-empty Name, a Lvl other than -1 and a CP value, so an explicit Lvl
                        // of -1 is dropped as if missing.
                        int definitionLevel = -1;

                        // Retrieve the data from the Dictionary object
                        if (templateDict.TryGetValue("Name", out value))
                        {
                            templateName = Convert.ToString(value);
                        }
                        if(templateDict.TryGetValue("Lvl", out value))
                        {
                            definitionLevel = Convert.ToInt32(value);
                        }

                        // Create and store the definition.
                        if (templateName != string.Empty && definitionLevel != -1 && templateDict.TryGetValue("CP", out value))
                        {
                            // CP must hold the list of charge dictionaries that the definition
                            // parses.
                            List<object> dataObjList = value as List<object>;

                            // create the definition
                            ChargedExplosionDefinition definition = new ChargedExplosionDefinition(templateName, definitionLevel, dataObjList);

                            // find the template within the model
                            ChargedExplosionTemplate template = GetTemplateByName(templateName);
                            // Levels of one name collect in a single template. A repeated level is
                            // added again, and FindDefinitionByLevel then returns the later one.
                            if(template == null)
                            {
                                // if it does not exist, create it and store it
                                template = new ChargedExplosionTemplate(templateName);
                                mTemplates.Add(templateName, template);
                            }

                            // store the definition
                            template.ChargedExplosionDefinitions.Add(definition);
                        }
                    }
                }
            }
        }

        public ChargedExplosionTemplate GetTemplateByName(string name)
        {
            ChargedExplosionTemplate obj = null;
            // A name that is not in the table leaves obj null, so callers get null rather than an
            // exception.
            mTemplates.TryGetValue(name, out obj);

            return obj;
        }
    }                   
}
