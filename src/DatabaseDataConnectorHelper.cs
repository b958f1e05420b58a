/*
 * Extension methods that turn a DatabaseDataSample into a double, either through the owning
 * connector's text mappings or from its numeric value.
 */
using System;
using System.Diagnostics;
using System.Linq;
using FendaVia.Renrivan.Connectors.Database.Results;

namespace FendaVia.Renrivan.Connectors.Database;

public static class DatabaseDataConnectorHelper
{
	public static double? GetMappedTextValue(this DatabaseDataSample sample, DatabaseDataConnectorSource source, TraceSource trace)
	{
		// If the source, its connector or the mapping collection is missing, the result is null
		// and nothing is traced.
		if (source?.DatabaseDataConnector?.DatabaseTextValuesMapping == null)
		{
			return null;
		}
		// Matching ignores case under the invariant culture, and the first of any duplicate texts
		// wins. For example, sample text "ON" matches a mapping whose Text is "on".
		DatabaseTextValueMapping databaseTextValueMapping = source.DatabaseDataConnector.DatabaseTextValuesMapping.FirstOrDefault(mapping => string.Compare(mapping.Text, sample.TextValue, StringComparison.InvariantCultureIgnoreCase) == 0);
		if (databaseTextValueMapping == null)
		{
			trace.TraceError(DatabaseResources.DatabaseMissingMapping, sample.TextValue, source.Tag);
			return null;
		}
		return databaseTextValueMapping.Value;
	}

	public static double? GetNumericValue(this DatabaseDataSample sample)
	{
		return sample?.NumericValue;
	}
}
