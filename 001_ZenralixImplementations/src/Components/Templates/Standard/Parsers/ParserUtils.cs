/*
 * Converts a JSON array of template elements into FlexBase objects. Each element supplies an id
 * from "id", a name from "n" and a mandatory flag from "m". Its "t" string selects which Flex type
 * is created, and an element whose t matches no type check is dropped. Enums take their variants
 * from "options", where each option may nest more options under "body", handled recursively by
 * PurseSubEnum. Folders take their children from "objects" through ParseSubFolder, which recurses
 * for nested folders. JsonToFlex returns a new top-level list, while the two private helpers add
 * into an existing folder or option.
 */
using System.Collections.Generic;
using Zenralix.Implementations.Components.Templates.Standard.Models;
using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Newtonsoft.Json.Linq;

namespace Zenralix.Implementations.Components.Templates.Standard.Parsers
{
    public static class ParserUtils
    {
        /// <summary>
        /// Entries logged by these helpers are filed under ParserTemplate's logger category.
        /// </summary>
        private static readonly Interfaces.Components.Logger.IAppLogger Logger = Interfaces.Components.Logger.LoggerFactoryWrapper.GetLogger<ParserTemplate>();

        /// <summary>
        /// Преобразование json  representation в список обозначений шаблона
        /// </summary>
        /// <param name="arrayOfObject"></param>
        /// <returns></returns>
        public static List<FlexBase> JsonToFlex(JArray arrayOfObject)
        {
            // Output order follows the input array. An empty array gives an empty list, and a null
            // array makes the loop throw.
            var contentObjects = new List<FlexBase>();

            foreach (JToken jsonRepresentationObject in arrayOfObject)
            {
                // A missing id or n falls back to an empty string, never null.
                string fId = jsonRepresentationObject.SelectToken("id") != null
                    ? (string)jsonRepresentationObject.SelectToken("id")
                    : string.Empty;
                string fName = jsonRepresentationObject.SelectToken("n") != null
                    ? (string)jsonRepresentationObject.SelectToken("n")
                    : string.Empty;
                // A missing m counts as mandatory: an element without m gets true, and one with
                // "m": false gets false. A value that cannot convert to bool makes the cast throw.
                bool fMandatory = jsonRepresentationObject.SelectToken("m") == null ||
                                  (bool)jsonRepresentationObject.SelectToken("m");

                // These are separate if statements, not else-ifs, so each element's t is compared
                // with every type string. The element is added once for each check it matches, and
                // not at all when t is missing or unknown.
                if ((string)jsonRepresentationObject.SelectToken("t") == FlexTypeString.GetValue(FlexType.CHECK))
                {
                    FlexCheck flex = new FlexCheck(fId, fName, fMandatory, false);
                    contentObjects.Add(flex);
                }

                if ((string)jsonRepresentationObject.SelectToken("t") == FlexTypeString.GetValue(FlexType.NUMBER))
                {
                    // Numbers are created with the whole long range as their bounds, so the
                    // template data sets no numeric limits here.
                    FlexNumeric flex = new FlexNumeric(fId, fName, fMandatory, false, long.MinValue,
                        long.MaxValue, false);
                    contentObjects.Add(flex);
                }

                if ((string)jsonRepresentationObject.SelectToken("t") == FlexTypeString.GetValue(FlexType.TEXT))
                {
                    FlexText flex = new FlexText(fId, fName, fMandatory, false);
                    contentObjects.Add(flex);
                }

                if ((string)jsonRepresentationObject.SelectToken("t") == FlexTypeString.GetValue(FlexType.MEDIA))
                {
                    FlexMedia flex = new FlexMedia(fId, fName, fMandatory, false);
                    contentObjects.Add(flex);
                }

                if ((string)jsonRepresentationObject.SelectToken("t") == FlexTypeString.GetValue(FlexType.DATE))
                {
                    FlexDate flex = new FlexDate(fId, fName, fMandatory, false);
                    contentObjects.Add(flex);
                }

                if ((string)jsonRepresentationObject.SelectToken("t") == FlexTypeString.GetValue(FlexType.TIME))
                {
                    FlexTime flex = new FlexTime(fId, fName, fMandatory, false, true);
                    contentObjects.Add(flex);
                }

                if ((string)jsonRepresentationObject.SelectToken("t") == FlexTypeString.GetValue(FlexType.ENUM))
                {
                    // The enum starts with no variants. Each entry of options becomes a
                    // VariantItemValue whose id and v default to empty strings, and a body array
                    // under an option is parsed into that option's children. Example:
                    // {"id":"1","v":"Yes","body":[{"id":"1.1","v":"Sub"}]} becomes option 1/Yes
                    // holding one child 1.1/Sub.
                    FlexEnum flex = new FlexEnum(fId, fName, fMandatory, false, null);

                    JArray enums = (JArray)jsonRepresentationObject.SelectToken("options");
                    // An enum with no options key is still added, with no variants.
                    if (enums != null)
                    {
                        foreach (JToken en in enums)
                        {
                            VariantItemValue subChild = new VariantItemValue()
                            {
                                Id = en.SelectToken("id") != null ? (string)en.SelectToken("id") : string.Empty,
                                Value = en.SelectToken("v") != null ? (string)en.SelectToken("v") : string.Empty,
                            };
                            // The cast throws if body is present but is not an array. A missing
                            // body yields null and the option keeps no children.
                            JArray nextArrayOfObject = (JArray)en.SelectToken("body");
                            if (nextArrayOfObject != null)
                            {
                                PurseSubEnum(nextArrayOfObject, subChild);
                            }

                            flex.Add(subChild);
                        }
                    }

                    contentObjects.Add(flex);
                }

                if ((string)jsonRepresentationObject.SelectToken("t") == FlexTypeString.GetValue(FlexType.FOLDER))
                {
                    // A folder must carry an objects array: a missing one reaches ParseSubFolder
                    // as null, its loop throws, and the whole parse fails.
                    FlexFolder flex = new FlexFolder(fId, fName, fMandatory, false, null);
                    ParseSubFolder((JArray)jsonRepresentationObject.SelectToken("objects"), flex);

                    contentObjects.Add(flex);
                }
            }

            return contentObjects;
        }

        /// <summary>
        /// Applies the same element rules as JsonToFlex, but adds each result to the given folder
        /// instead of a list. A nested folder gets its own new FlexFolder and a recursive call, so
        /// the depth of the result follows the JSON nesting. Errors are logged at Debug and
        /// rethrown, so a failure at any depth aborts the outer parse.
        /// </summary>
        private static void ParseSubFolder(JArray arrayOfObject,
            FlexFolder content)
        {
            try
            {
                foreach (JToken jsonRepresentationObject in arrayOfObject)
                {
                    string fId = jsonRepresentationObject.SelectToken("id") != null
                        ? (string)jsonRepresentationObject.SelectToken("id")
                        : string.Empty;
                    string fName = jsonRepresentationObject.SelectToken("n") != null
                        ? (string)jsonRepresentationObject.SelectToken("n")
                        : string.Empty;
                    // As at the top level, an absent m makes the element mandatory.
                    bool fMandatory = jsonRepresentationObject.SelectToken("m") == null ||
                                      (bool)jsonRepresentationObject.SelectToken("m");

                    if ((string)jsonRepresentationObject.SelectToken("t") ==
                        FlexTypeString.GetValue(FlexType.CHECK))
                    {
                        FlexCheck flex = new FlexCheck(fId, fName, fMandatory, false);
                        content.Add(flex);
                    }

                    if ((string)jsonRepresentationObject.SelectToken("t") ==
                        FlexTypeString.GetValue(FlexType.NUMBER))
                    {
                        FlexNumeric flex = new FlexNumeric(fId, fName, fMandatory, false, long.MinValue,
                            long.MaxValue, false);
                        content.Add(flex);
                    }

                    if ((string)jsonRepresentationObject.SelectToken("t") == FlexTypeString.GetValue(FlexType.TEXT))
                    {
                        FlexText flex = new FlexText(fId, fName, fMandatory, false);
                        content.Add(flex);
                    }

                    if ((string)jsonRepresentationObject.SelectToken("t") ==
                        FlexTypeString.GetValue(FlexType.MEDIA))
                    {
                        FlexMedia flex = new FlexMedia(fId, fName, fMandatory, false);
                        content.Add(flex);
                    }

                    if ((string)jsonRepresentationObject.SelectToken("t") == FlexTypeString.GetValue(FlexType.DATE))
                    {
                        FlexDate flex = new FlexDate(fId, fName, fMandatory, false);
                        content.Add(flex);
                    }

                    if ((string)jsonRepresentationObject.SelectToken("t") == FlexTypeString.GetValue(FlexType.TIME))
                    {
                        FlexTime flex = new FlexTime(fId, fName, fMandatory, false, true);
                        content.Add(flex);
                    }

                    if ((string)jsonRepresentationObject.SelectToken("t") == FlexTypeString.GetValue(FlexType.ENUM))
                    {
                        FlexEnum flex = new FlexEnum(fId, fName, fMandatory, false, null);

                        JArray enums = (JArray)jsonRepresentationObject.SelectToken("options");
                        if (enums != null)
                        {
                            foreach (JToken en in enums)
                            {
                                VariantItemValue subChild = new VariantItemValue()
                                {
                                    Id = en.SelectToken("id") != null ? (string)en.SelectToken("id") : string.Empty,
                                    Value = en.SelectToken("v") != null ? (string)en.SelectToken("v") : string.Empty,
                                };
                                JArray nextArrayOfObject = (JArray)en.SelectToken("body");
                                if (nextArrayOfObject != null)
                                {
                                    PurseSubEnum(nextArrayOfObject, subChild);
                                }

                                flex.Add(subChild);
                            }
                        }

                        content.Add(flex);
                    }

                    if ((string)jsonRepresentationObject.SelectToken("t") ==
                        FlexTypeString.GetValue(FlexType.FOLDER))
                    {
                        FlexFolder flex = new FlexFolder(fId, fName, fMandatory, false, null);

                        // Each nested folder level adds one level of recursion. A child folder
                        // without objects throws here and unwinds through every enclosing call.
                        ParseSubFolder((JArray)jsonRepresentationObject.SelectToken("objects"), flex);

                        content.Add(flex);
                    }
                }
            }
            catch (System.Exception e)
            {
                Logger.Debug(e.Message + " " + e.StackTrace, e);
                throw e;
            }
        }

        /// <summary>
        /// Walks one level of enum options, adding each as a child of content and recursing into
        /// its body. A missing id or v becomes an empty string, and errors are logged at Debug and
        /// rethrown.
        /// </summary>
        private static void PurseSubEnum(JArray arrayOfObject, VariantItemValue content)
        {
            try
            {
                foreach (JToken jsonRepresentationObject in arrayOfObject)
                {
                    VariantItemValue subChild = new VariantItemValue()
                    {
                        Id = jsonRepresentationObject.SelectToken("id") != null
                            ? (string)jsonRepresentationObject.SelectToken("id")
                            : string.Empty,
                        Value = jsonRepresentationObject.SelectToken("v") != null
                            ? (string)jsonRepresentationObject.SelectToken("v")
                            : string.Empty,
                    };

                    JArray nextArrayOfObject = (JArray)jsonRepresentationObject.SelectToken("body");
                    if (nextArrayOfObject != null)
                    {
                        // Recursion stops at options that have no body key.
                        PurseSubEnum(nextArrayOfObject, subChild);
                    }

                    content.Add(subChild);
                }
            }
            catch (System.Exception e)
            {
                Logger.Debug(e.Message + " " + e.StackTrace, e);
                throw e;
            }
        }
    }
}
