/*
 * Builds a maintainer export profile from a JSON import profile. It copies the template,
 * overwrites its fields with the import's column settings and validates the result. The quantity
 * and note columns become writable, and every other column up to the expected count becomes
 * read-only.
 */
using System.IO; using System.Linq; using System.Text.Json; using System.Text.Json.Serialization; using Belsarel.Leltar.Domain.ImportProfiles; using Belsarel.Leltar.Domain.MaintainerExports;
namespace Belsarel.Leltar.Application.MaintainerExports;
public static class ReturnProfileFactory
{
 public static MaintainerExportProfile FromImport(string json, MaintainerExportProfile template)
 {
  // Property names match regardless of case, and enums accept camelCase strings or integers. A
  // null result throws.
  var imported = JsonSerializer.Deserialize<ImportProfile>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true) } }) ?? throw new InvalidDataException("A leltárív oszlopbeállításai nem olvashatók.");
  // SingleOrDefault also throws if more than one mapping targets this field.
  var note = imported.Mappings.SingleOrDefault(x => x.TargetField is "SourceNoteRaw") ?? throw new InvalidDataException("Nincs kijelölve a Megjegyzés oszlopa. A betöltés oszlopbeállításainál ezt is meg kell adni.");
  var quantity = imported.Mappings.SingleOrDefault(x => x.TargetField is "InventoryQuantity") ?? throw new InvalidDataException("Nincs kijelölve a Valós mennyiség oszlopa. A betöltés oszlopbeállításainál ezt is meg kell adni.");
  var writable = new[]{quantity.ColumnReference,note.ColumnReference};
  // For example, a count of 3 yields A, B, C, and a count of 0 yields an empty array.
  var all = Enumerable.Range(1,imported.ExpectedColumnCount).Select(ColumnName).ToArray();
  // ToDictionary throws if two mappings share a column reference.
  var profile = template with {ProfileId="return-"+imported.ProfileId,Version=imported.Version,DisplayName="Valós mennyiség és megjegyzés",SourceImportProfileId=imported.ProfileId,SourceImportProfileVersion=imported.Version,WorksheetName=imported.WorksheetName,HeaderRowNumber=imported.HeaderRowNumber,ExpectedBusinessColumnCount=imported.ExpectedColumnCount,SourceBusinessKeyColumns=imported.BusinessKeyColumns,NoteColumn=note.ColumnReference,ExpectedNoteHeader=note.ExpectedHeader,QuantityColumn=quantity.ColumnReference,WritableColumns=writable,ReadOnlyColumns=all.Except(writable,StringComparer.Ordinal).ToArray(),Headers=imported.Mappings.ToDictionary(x=>x.ColumnReference,x=>x.ExpectedHeader),RowDetectionColumns=imported.RowDetectionColumns};
  MaintainerExportService.ValidateProfile(profile);
  return profile;
 }
 /// <summary>
 /// Works in bijective base 26. For example, 28 becomes 27, giving 'B', then 1 becomes 0, giving
 /// 'A', so the result is "AB". Zero or a negative index returns an empty string.
 /// </summary>
 public static string ColumnName(int index){var result="";for(;index>0;index/=26){index--;char c=(char)('A'+index%26);result=c+result;}return result;}
}
