/*
 * Turns one attribute value of an entity into display text. The entity's formatted values are
 * preferred, but money and integer values skip them and are converted from the raw value. Other
 * values with no formatted text are converted according to their type. A null value yields null.
 */
using System;
using System.Linq;
using TelriNia.Xrm.OrganizationService;

namespace Power_Merge.Utilities
{
    #region Utility Functions
    
    public class UtilityFunction
    {
        /// <summary>
        /// pobjAttributeValue is the raw value, and pstrAttributeName is its key in
        /// pobjEntity.FormattedValues; the entity is read only for that lookup.
        /// </summary>
        public static string GetAttributeValue(object pobjAttributeValue, string pstrAttributeName, Entity pobjEntity)
        {

            string strAttributeValue = null;
            
            if (pobjAttributeValue != null)
			{
                Type lstrtypeAttributeObj = pobjAttributeValue.GetType();
                // Money and int bypass the formatted text, so an int 1500 becomes "1500" with no
                // formatting applied.
                if (lstrtypeAttributeObj != typeof(Money) && lstrtypeAttributeObj != typeof(int))
                {
                    KeyValuePair<string, string> formattedvalues = pobjEntity.FormattedValues.Where(c => c.Key == pstrAttributeName).FirstOrDefault();
                    if (formattedvalues != null)
                        strAttributeValue = formattedvalues.Value;
                }
                if (strAttributeValue == null)
                {
                    // Strings, numbers, dates and booleans have a type code other than Object and
                    // are converted directly; complex types fall through to the type checks below.
                    if (Convert.GetTypeCode(pobjAttributeValue) != TypeCode.Object)
                        strAttributeValue = Convert.ToString(pobjAttributeValue);
                    else if (lstrtypeAttributeObj == typeof(EntityReference))
                        strAttributeValue = ((EntityReference)pobjAttributeValue).Name;
                    else if (lstrtypeAttributeObj == typeof(Money))
                        //free text currency
                        strAttributeValue = Convert.ToString(((Money)pobjAttributeValue).Value);
                    else if (lstrtypeAttributeObj == typeof(OptionSetValue))
                        //dropdown
                        strAttributeValue = Convert.ToString(((OptionSetValue)pobjAttributeValue).Value);
                    else if (lstrtypeAttributeObj == typeof(AliasedValue))
                        strAttributeValue = ((AliasedValue)pobjAttributeValue).Value.ToString();
                    else if (lstrtypeAttributeObj == typeof(int))
                        strAttributeValue = Convert.ToString((int)pobjAttributeValue);
                    else
                        strAttributeValue = pobjAttributeValue.ToString();
                }
            }

            return strAttributeValue;
        }
    }
    #endregion
}
