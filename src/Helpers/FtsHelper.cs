/*
 * Builds and runs full-text searches over geodatabase tables and feature classes stored in Oracle,
 * SQL Server or PostgreSQL. TryGetFtsQueryTemplate reads a per-dataset JSON query template from a
 * configuration table in the same owner schema. GetFtsQueryDef turns the user's text into a WHERE
 * clause using that template, and Search runs it against each configured dataset until the result
 * limit is reached. GetGeometryForSpatialFilter unions chosen polygons into one geometry that
 * Search can use as an intersect filter. Configuration and spatial-filter failures are sent
 * through the MvvmLight messenger as error UserMessages instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using RUIANSearchAddin.Messages;
using RUIANSearchAddin.Models;

namespace RUIANSearchAddin.Helpers
{
    using System.Runtime.InteropServices;

    public static class FtsHelper
    {
        /// <summary>
        /// Runs a chain of checks: supported DBMS, config table present, its three configured
        /// columns present, a config row for this dataset, a non-empty FTS field name that exists
        /// in the dataset, and a non-empty JSON template. Each failed check throws, so the single
        /// catch reports the problem and returns false with a null template.
        /// </summary>
        public static bool TryGetFtsQueryTemplate(IDataset dataset, FtsDefinitionConfig ftsDefinition, out FtsConfigModel ftsQueryConfig)
        {
            ICursor cfgCursor = null;
            try
            {
                // The same workspace object is used through several interfaces: name lookup,
                // opening tables, and identifying the DBMS.
                IWorkspace2 ftsWorkspace = dataset.Workspace as IWorkspace2;
                IFeatureWorkspace ftsFeatWorkspace = ftsWorkspace as IFeatureWorkspace;
                ISQLSyntax sql = ftsWorkspace as ISQLSyntax;
                IDatabaseConnectionInfo2 dbInfo = ftsWorkspace as IDatabaseConnectionInfo2;
                if (dbInfo.ConnectionDBMS != esriConnectionDBMS.esriDBMS_Oracle && dbInfo.ConnectionDBMS != esriConnectionDBMS.esriDBMS_SQLServer && dbInfo.ConnectionDBMS != esriConnectionDBMS.esriDBMS_PostgreSQL)
                    throw new Exception(String.Format("Vynechávám dataset {0}, nepodporovaná databáze {1}.", dataset.BrowseName, dbInfo.ConnectionDBMS));
                
                // Nazev tabulky datasetu whitout database owner name
                string ftsTableName = (dataset.BrowseName.IndexOf(".") > -1) ? dataset.BrowseName.Substring(dataset.BrowseName.LastIndexOf(".") + 1) : dataset.BrowseName;
                // Nazev database owner name - musi byt stejny jako u config tabulky
                string ftsTableDbName = dataset.BrowseName.Substring(0, dataset.BrowseName.LastIndexOf(".") + 1);
                
                // For a browse name such as OWNER.ADDR, the lines above give the table name ADDR
                // and the prefix "OWNER." with its trailing dot kept. With no dot, the prefix is
                // empty. The prefix is added below only when the configured config table name has
                // no owner of its own.
                string ftsConfigTableName = ftsDefinition.FtsConfigTable.TableName;
                if (String.IsNullOrEmpty(ftsDefinition.FtsConfigTable.TableName))
                    throw new Exception(String.Format("Vynechávám dataset {0}, název konfigurační FTS tabulky není zadán.", dataset.BrowseName));

                if (ftsConfigTableName.IndexOf(".") == -1) 
                    ftsConfigTableName = ftsTableDbName + ftsConfigTableName;

                ITable ftsConfigTable = null;
                // The config table must exist as a table in the dataset's own workspace; otherwise
                // the dataset is skipped.
                if (ftsWorkspace.get_NameExists(esriDatasetType.esriDTTable, ftsConfigTableName))
                    ftsConfigTable = ftsFeatWorkspace.OpenTable(ftsConfigTableName);
                else
                    throw new Exception(String.Format("Vynechávám dataset {0}, nebyla nalezena FTS konfigurační tabulka {1}.", ftsTableName, ftsDefinition.FtsConfigTable.TableName));
              
                // All three configured columns must exist before any row is read: FTS field name,
                // table name and JSON template.
                if (ftsConfigTable.FindField(ftsDefinition.FtsConfigTable.FieldNameFts) == -1 ||
                    ftsConfigTable.FindField(ftsDefinition.FtsConfigTable.FieldNameFtsTable) == -1 ||
                    ftsConfigTable.FindField(ftsDefinition.FtsConfigTable.FieldNameFtsConfig) == -1)
                {
                    throw new Exception(String.Format("Vynechávám dataset {0}, ve FTS konfigurační tabulce chybí systémové atributy.", ftsTableName));
                }
                
                // Check if there are records in the config table
                string queryCfg = String.Format("UPPER({0})='{1}'", ftsDefinition.FtsConfigTable.FieldNameFtsTable, ftsTableName.ToUpper());
                // Rows are matched on the table name without its owner, with both sides
                // upper-cased, so ADDR, addr and Addr select the same configuration row. Only the
                // first matching row is used.
                IQueryFilter queryFilter = new QueryFilterClass();
                queryFilter.SubFields = "*";
                queryFilter.WhereClause = queryCfg;
                // This is a recycling cursor, so cfgRecord is read before the cursor is released
                // in finally.
                cfgCursor = ftsConfigTable.Search(queryFilter, true);
                IRow cfgRecord = cfgCursor.NextRow();
                if (cfgRecord == null)
                {
                    throw new Exception(String.Format("Vynechávám dataset {0}, ve FTS konfigurační tabulce chybí konfigurace pro tento dataset.", ftsTableName));
                }
                
                // The config row names the dataset column that holds the searchable text. A DBNull
                // value becomes an empty string through ToString and is rejected by the next
                // check.
                string ftsAttributeName = cfgRecord.get_Value(cfgRecord.Fields.FindField(ftsDefinition.FtsConfigTable.FieldNameFts)).ToString();
                if (String.IsNullOrEmpty(ftsAttributeName))
                {
                    throw new Exception(String.Format("Vynechávám dataset {0}, ve FTS konfigurační tabulce chybí hodnota field_name pro tento dataset.", ftsTableName));
                }

                // Overit existenci FTS pole v datasetu
                IFeatureClass datasetFeatClass;
                int ftsFieldIdx;
                ITable datasetTable;
                // Only feature classes and plain tables are checked for the FTS field; other
                // dataset types skip this check. The dataset is opened here only to look up the
                // field.
                if (dataset.Type == esriDatasetType.esriDTFeatureClass)
                {
                    if (ftsWorkspace.get_NameExists(esriDatasetType.esriDTFeatureClass, dataset.BrowseName))
                    {
                        datasetFeatClass = ftsFeatWorkspace.OpenFeatureClass(dataset.BrowseName);
                        ftsFieldIdx = datasetFeatClass.Fields.FindField(ftsAttributeName);
                        if (ftsFieldIdx == -1)
                        {
                            throw new Exception(String.Format("Vynechávám dataset {0}, pole {1} nebylo nalezeno v tomto datasetu.", ftsTableName, ftsAttributeName));
                        }
                    }
                    else
                    {
                        throw new Exception(String.Format("Vynechávám dataset {0}, nepodařilo se jej načíst", ftsTableName));
                    }
                } else if (dataset.Type == esriDatasetType.esriDTTable)
                {
                    if (ftsWorkspace.get_NameExists(esriDatasetType.esriDTTable, dataset.BrowseName))
                    {
                        datasetTable = ftsFeatWorkspace.OpenTable(dataset.BrowseName);
                        ftsFieldIdx = datasetTable.Fields.FindField(ftsAttributeName);
                        if (ftsFieldIdx == -1)
                        {
                            throw new Exception(String.Format("Vynechávám dataset {0}, pole {1} nebylo v tomto datasetu nalezeno.", ftsTableName, ftsAttributeName));
                        }
                    }
                    else
                    {
                        throw new Exception(String.Format("Vynechávám dataset {0}, nepodařilo se ji načíst", ftsTableName));
                    }
                }

                // The JSON template is read from the third configured column and parsed by
                // FtsConfigModel.
                string ftsConfig = cfgRecord.get_Value(cfgRecord.Fields.FindField(ftsDefinition.FtsConfigTable.FieldNameFtsConfig)).ToString();
                if (String.IsNullOrEmpty(ftsConfig))
                {
                    throw new Exception(String.Format("Vynechávám dataset {0}, ve FTS konfigurační tabulce chybí konfigurační JSON šablona pro tento dataset.", ftsTableName));
                }
                
                ftsQueryConfig = new FtsConfigModel(ftsConfig);
                return true;
                }
            catch (Exception ex)
            {
                // Both the message and its details carry the full exception text, including the
                // stack trace.
                Messenger.Default.Send<UserMessage>(new UserMessage(String.Format("Nepodařilo se vytvořit konfiguraci fulltextového vyhledávání pro dataset {0}. \n\nChyba: {1}", 
                    dataset.BrowseName,
                    ex.ToString()),
                    ex.ToString(), UserMessageType.Error));
                ftsQueryConfig = null;
                return false;
            }
            finally
            {
                // The config table's cursor is released on every path.
                if (cfgCursor != null && Marshal.IsComObject(cfgCursor))
                    Marshal.FinalReleaseComObject(cfgCursor);
            }
        }

        /// <summary>
        /// Splits the text into tokens and formats each one with the template. Integers use
        /// NumberTemplate and all other tokens use StringTemplate. Tokens are joined with AND, or
        /// with &amp; on PostgreSQL, and the joined text fills {0} of WhereClauseTemplate while
        /// maxResults fills {1}. Null or blank text returns a model with no WHERE clause.
        /// </summary>
        private static FtsQueryDefModel GetFtsQueryDef(String text, FtsConfigModel ftsQueryConfig, IDataset ftsDataset, int maxResults)
        {
            FtsQueryDefModel result = new FtsQueryDefModel();
            String whereClause = String.Empty;

            // LIKE operator match any character
            String anyCharRegEx = "%";

            // Connection check
            IWorkspace ftsDatasetWorkspace = ftsDataset.Workspace;
            IDatabaseConnectionInfo2 dbInfo = ftsDatasetWorkspace as IDatabaseConnectionInfo2;
            
            // Postgres prefix match
            if (dbInfo.ConnectionDBMS == esriConnectionDBMS.esriDBMS_PostgreSQL)
            {
                // This suffix is added only to text tokens in the ordering list: % by default and
                // :* on PostgreSQL.
                anyCharRegEx = ":*";
            }
            if (!String.IsNullOrEmpty(text) && text.Trim().Length > 0)
            {
                // Colons and parentheses are removed before the text is split on space, slash and
                // comma. For example, "Main St 12/5" gives the tokens Main, St, 12 and 5.
                String textToParse = Regex.Replace(text.Trim(), @"(:|\(|\))", "");
                String[] tokens = textToParse.Split(new char[] {' ', '/', ','});
                List<String> orderList = new List<String>();

                foreach (String token in tokens)
                {
                    string tokenToSearch = token.Trim();
                    // Consecutive separators produce empty tokens, which are skipped here before
                    // any connector is added.
                    if (String.IsNullOrEmpty(tokenToSearch) && tokenToSearch.Trim().Length == 0)
                        continue;

                    // A connector is added before every token except the first, so the clause
                    // never starts or ends with a connector.
                    if (whereClause.Length > 0)
                    {
                        if (dbInfo.ConnectionDBMS == esriConnectionDBMS.esriDBMS_PostgreSQL)
                            whereClause += " & ";
                        else
                            whereClause += " AND ";
                    }

                    // close num token with . or ,
                    tokenToSearch = Regex.Replace(tokenToSearch, @"^(\d+)(,|\.)$", "$1");

                    int number;
                    // A token such as "12." was already cut to "12" above, so it parses and goes
                    // through NumberTemplate. Any token that int.TryParse rejects, such as "12a",
                    // goes through StringTemplate with the token text as {0}.
                    if (int.TryParse(tokenToSearch, NumberStyles.Any, CultureInfo.InvariantCulture, out number))
                    {
                        whereClause += String.Format(ftsQueryConfig.Config.NumberTemplate, 
                                                     number);
                        // Numbers enter the ordering list unchanged, while text tokens get the
                        // suffix; for example, Main becomes Main% by default.
                        orderList.Add(tokenToSearch);
                    }
                    else
                    {
                        whereClause += String.Format(ftsQueryConfig.Config.StringTemplate, 
                                                     tokenToSearch);
                        orderList.Add(String.Format("{0}{1}", tokenToSearch, anyCharRegEx));
                    }
                }

                // WHERE CLAUSE
                whereClause = String.Format(ftsQueryConfig.Config.WhereClauseTemplate, 
                                            whereClause, 
                                            maxResults);

                // ORDER BY
                if (!String.IsNullOrEmpty(ftsQueryConfig.Config.OrderByTemplate) && orderList.Count > 1)
                {
                    // An ORDER BY postfix is built only on Oracle and only when there are at least
                    // two tokens. The tokens joined by commas fill {0}, for example Main%,12.
                    if (dbInfo.ConnectionDBMS == esriConnectionDBMS.esriDBMS_Oracle)
                        result.PostfixClause = String.Format(ftsQueryConfig.Config.OrderByTemplate, String.Join(",", orderList.ToArray()));
                }

                // LIMIT
                if (!String.IsNullOrEmpty(ftsQueryConfig.Config.LimitTemplate) && maxResults > -1)
                {
                    // On Oracle, LimitTemplate formatted with maxResults is added after the WHERE
                    // clause. A negative maxResults skips it. Other databases get maxResults only
                    // through WhereClauseTemplate.
                    if (dbInfo.ConnectionDBMS == esriConnectionDBMS.esriDBMS_Oracle)
                        whereClause = String.Format("{0} {1}", 
                                                    whereClause, 
                                                    String.Format(ftsQueryConfig.Config.LimitTemplate, 
                                                                  maxResults));
                }

                result.WhereClause = whereClause;
            }

            return result;
        }

        /// <summary>
        /// Ensures provided text contains only alphanumeric characters
        /// </summary>
        /// <param name="text">Character set to check</param>
        /// <returns></returns>
        private static bool HasOnlyAllowedChars(String text)
        {
            // Any character other than a letter, digit, dot, comma, slash or space rejects the
            // text. For example, "A-1" fails because of the hyphen.
            char[] charArray = text.ToCharArray();
            if (charArray.Any(c => !(Char.IsLetterOrDigit(c) || c == '.' || c == ',' || c == '/' || c == ' ')))
                return false;
            return true;
        }

        /// <summary>
        /// Ensures provided text contains required number of alphanumeric characters
        /// </summary>
        /// <param name="searchString">Character set to check</param>
        /// <param name="stringPattern">Pattern to match</param>
        /// <returns></returns>
        private static bool IsPatternMatch(String searchString, String stringPattern)
        {
            // A missing or unknown pattern falls back to alpha. The alpha pattern needs at least
            // one letter; alphanumeric needs at least one letter and at least one digit. For
            // example, "Main 12" passes both, "Main" passes only alpha, and "12" passes neither.
            bool result = false;
            if (String.IsNullOrEmpty(stringPattern) || (stringPattern != "alpha" && stringPattern != "alphanumeric"))
                stringPattern = "alpha";

            if (stringPattern == "alpha" && searchString.Any(Char.IsLetter))
                result = true;
            if (stringPattern == "alphanumeric" && searchString.Any(Char.IsLetter) && searchString.Any(Char.IsDigit))
                result = true;

            return result;
        }
        
        /// <summary>
        /// Datasets are searched in order, each only when the trimmed text meets its
        /// SearchStringReqs, and rows are collected until maxResults is reached. Text that is blank
        /// or shorter than minTextLength returns an empty list. When the text is long enough but
        /// yields no rows, one placeholder result with OID "-1" is returned, tied to the first
        /// dataset.
        /// </summary>
        public static List<FtsResultModel> Search(string textToSearch, FtsDefinitionModel ftsDefinition, int minTextLength, int maxResults)
        {
            List<FtsResultModel> results = new List<FtsResultModel>();
            
            String compText = textToSearch.Trim();
            if (String.IsNullOrEmpty(compText) || compText.Length < minTextLength) 
                return results;

            int resultCount = 0;
            foreach (FtsDatasetDefinitionModel ftsDataset in ftsDefinition.FtsDatasets)
            {
                // This check runs before each dataset and the row loop below stops at the same
                // limit, so the list never grows past maxResults.
                if (!(results.Count < maxResults)) 
                    return results;

                if (IsPatternMatch(compText, ftsDataset.SearchStringReqs))
                {
                    // Ensure there are no weird characters in the string
                    if (!HasOnlyAllowedChars(compText)) break;

                    FtsQueryDefModel queryModel = FtsHelper.GetFtsQueryDef(compText, ftsDataset.FtsQueryConfig,
                                                                           ftsDataset.FtsDataset, maxResults);

                    // Search does not catch this exception, so it reaches the caller.
                    if (String.IsNullOrEmpty(queryModel.WhereClause))
                        throw new Exception("Nepodařilo se sestavit WHERE podmínku.");

                    IFeatureClass ftsFeatureClass = ftsDataset.FtsDataset as IFeatureClass;
                    ITable ftsTable = ftsDataset.FtsDataset as ITable;
                    ICursor featureCursor = null;
                    IQueryFilter queryFilter = null;
                    // Feature classes get a spatial filter with the definition's geometry and
                    // attribute-first search order; plain tables get an attribute-only filter.
                    // Both request only the OID, FTS text, URL id and map key fields, so values
                    // are read by cursor field position.
                    if (ftsFeatureClass != null)
                    {
                        // Setup spatial filter if it is defined, if not spatial filter is set to default (entire extent)
                        ISpatialFilter spatialFilter = new SpatialFilterClass
                        {
                            Geometry = ftsDefinition.SpatialFilterGeometry,
                            GeometryField = ftsFeatureClass.ShapeFieldName,
                            SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects,
                            SearchOrder = esriSearchOrder.esriSearchOrderAttribute,
                            SubFields = String.Format("{0},{1},{2},{3}", ftsFeatureClass.OIDFieldName, ftsDataset.FieldNameFts, ftsDataset.FieldNameUrlId, ftsDataset.FtsToMapResultsKeyFieldName),
                            WhereClause = queryModel.WhereClause
                        };
                   
                        queryFilter = spatialFilter;
                    } else if (ftsTable != null)
                    {
                        queryFilter = new QueryFilterClass()
                        {
                            WhereClause = queryModel.WhereClause,
                            SubFields = String.Format("{0},{1},{2},{3}", ftsTable.OIDFieldName, ftsDataset.FieldNameFts, ftsDataset.FieldNameUrlId, ftsDataset.FtsToMapResultsKeyFieldName)
                        };
                    }

                    // The prefix clause and the postfix clause, which is the Oracle ORDER BY, are
                    // attached through the filter's definition interface only when present.
                    IQueryFilterDefinition2 queryFilterFtsDefinition = (IQueryFilterDefinition2) queryFilter;
                    if (!String.IsNullOrEmpty(queryModel.PostfixClause))
                    {
                        queryFilterFtsDefinition.PostfixClause = queryModel.PostfixClause;
                    }

                    if (!String.IsNullOrEmpty(queryModel.PrefixClause))
                    {
                        queryFilterFtsDefinition.PrefixClause = queryModel.PrefixClause;
                    }

                    // The query runs through the dataset's ITable view, which also covers feature
                    // classes.
                    featureCursor = ftsTable.Search(queryFilter, true);
                    IRow foundRow = null;
                    // NextRow is called before the limit is tested, so when the limit is hit one
                    // more row is fetched and not used.
                    while ((foundRow = featureCursor.NextRow()) != null &&
                           resultCount < maxResults)
                    {
                        string resultFtsFieldValue = Convert.ToString(foundRow.get_Value(featureCursor.FindField(ftsDataset.FieldNameFts)));
                        string resultOid = Convert.ToString(foundRow.get_Value(featureCursor.FindField(ftsTable.OIDFieldName)));
                        string resultIdValue = string.Empty;
                        // The URL id and map key fields are optional; when one is not configured,
                        // the result gets an empty string for it.
                        if (!string.IsNullOrEmpty(ftsDataset.FieldNameUrlId))
                            resultIdValue = Convert.ToString(foundRow.get_Value(featureCursor.FindField(ftsDataset.FieldNameUrlId)));
                        
                        string resultFtsToMapKey = string.Empty;
                        if (!string.IsNullOrEmpty(ftsDataset.FtsToMapResultsKeyFieldName))
                            resultFtsToMapKey = Convert.ToString(foundRow.get_Value(featureCursor.FindField(ftsDataset.FtsToMapResultsKeyFieldName)));

                        FtsResultModel ftsResult = new FtsResultModel(ftsDataset, resultFtsFieldValue, resultOid, resultIdValue, resultFtsToMapKey);
                         
                        results.Add(ftsResult);
                        resultCount++;
                    }

                    // Releases this dataset's cursor before the next dataset is searched.
                    if (Marshal.IsComObject(featureCursor))
                        Marshal.FinalReleaseComObject(featureCursor);
                }
                
            }

            // The placeholder needs at least one configured dataset to attach to.
            if (results.Count == 0)
                results.Add(new FtsResultModel(ftsDefinition.FtsDatasets[0], "Nebyly nalezeny žádné výsledky", "-1", "", ""));

            return results;
        }

        #region << Spatial Filter Polygon 

        /// <summary>
        /// Selects features whose fieldName value is in the comma-separated fieldValues list and
        /// unions their shapes into one polygon. For example, fieldName CODE with values 1,2 gives
        /// CODE IN (1,2). Returns null when the dataset is not a polygon feature class, when
        /// nothing matches, or when an error occurs. Errors are sent as messages rather than
        /// thrown.
        /// </summary>
        public static IGeometry GetGeometryForSpatialFilter(IDataset dataset, string fieldName, string fieldValues)
        {
            ITopologicalOperator topoResult = new PolygonClass();
            try
            {
                IFeatureClass datasetFeatClass = dataset as IFeatureClass;
                if (datasetFeatClass == null)
                    throw new Exception(String.Format("Nepodařilo se získat třídu prvků pro nastavení prostorového filtru. Hledám {0}.", dataset.BrowseName));
                
                if (!(datasetFeatClass.ShapeType == esriGeometryType.esriGeometryPolygon))
                    throw new Exception(String.Format("Třída prvků {0} má špatný typ geometrie, je požadován typ geometrie polygon.", dataset.BrowseName));

                IQueryFilter queryFilter = new QueryFilterClass
                {
                    WhereClause = String.Format("{0} IN ({1})", fieldName, fieldValues)
                };

                IFeatureCursor featureCursor = datasetFeatClass.Search(queryFilter, true);
                // The bag gets the feature class's spatial reference, so the union result uses the
                // same coordinates.
                IGeometry geometryBag = new GeometryBagClass();
                IGeoDataset geoDataset = datasetFeatClass as IGeoDataset;
                geometryBag.SpatialReference = geoDataset.SpatialReference;
                IGeometryCollection geometryCollection = geometryBag as IGeometryCollection;

                IFeature feat = null;
                while ((feat = featureCursor.NextFeature()) != null) 
                {
                    // Null or empty shapes are left out of the union.
                    if (feat.ShapeCopy != null && !feat.ShapeCopy.IsEmpty)
                        geometryCollection.AddGeometry(feat.ShapeCopy, Type.Missing, Type.Missing);
                }

                // Releases a COM recycling cursor right away instead of waiting for garbage
                // collection.
                if (Marshal.IsComObject(featureCursor))
                    Marshal.FinalReleaseComObject(featureCursor);
                
                if (geometryBag != null)
                {
                    // An empty bag leaves the polygon empty, which makes the method return null
                    // below.
                    topoResult.ConstructUnion(geometryBag as IEnumGeometry);
                }
            } catch (Exception ex)
            {
                Messenger.Default.Send<UserMessage>(new UserMessage(String.Format("Nepodařilo se nastavit prostorový filtr. \n\nChyba: {0}",
                    ex.ToString()), ex.ToString(), UserMessageType.Error));
            }
            return (!(topoResult as IGeometry).IsEmpty) ? (topoResult as IGeometry) : null;
        }

        #endregion

    }
}
