/*
 * Provides the import profile JSON, the deserialized ImportProfile and a return template, all
 * built around the seven-column HeaderRow. The JSON maps each of columns A to G to the header at
 * the same index. ImportJson's parameters change only the asset-number duplicate policy and the
 * field mapped to column G.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Belsarel.Leltar.Domain.ImportProfiles;
using Belsarel.Leltar.Domain.MaintainerExports;

namespace Belsarel.Leltar.Tests;

public static class TestProfiles
{
    /// <summary>
    /// Header texts for columns A to G in order, indexed by column position.
    /// </summary>
    public static readonly string[] HeaderRow = ["Körzet", "Eszközszám", "Alszám", "Megnevezés", "Mennyiség", "Valós mennyiség", "Megjegyzés"];

    /// <summary>
    /// The $$ raw string keeps single braces as JSON while {{…}} interpolates. Every mapping is
    /// required and approved, and only column B gets the given duplicate policy.
    /// </summary>
    public static string ImportJson(string duplicatePolicy = "allow", string noteField = "SourceNoteRaw") => $$"""
        {"profileId":"idea","version":1,"displayName":"IDEA","maintainerScope":"teszt","status":"active","importEnabled":true,
         "worksheetName":"Leltár","headerRowNumber":1,"expectedColumnCount":7,"rowDetectionColumns":["B"],"businessKeyColumns":["B","C"],
         "decisions":[],"mappings":[
          {{Map("InventoryAreaCode", "A", 0)}},{{Map("SourceAssetNumber", "B", 1, "text", duplicatePolicy)}},{{Map("SourceSubNumber", "C", 2)}},
          {{Map("DisplayName", "D", 3)}},{{Map("ExpectedQuantity", "E", 4, "decimal")}},{{Map("InventoryQuantity", "F", 5, "decimal")}},{{Map(noteField, "G", 6)}}]}
        """;

    /// <summary>
    /// Deserializes with Options so that camelCase enum strings in the JSON parse.
    /// </summary>
    public static ImportProfile Import(string duplicatePolicy = "allow") =>
        JsonSerializer.Deserialize<ImportProfile>(ImportJson(duplicatePolicy), Options)!;

    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) } };

    /// <summary>
    /// The template writes columns F and G and keeps A to E read-only. It appends new notes to
    /// existing ones with " - ". Headers is left empty, and FromImport fills it from the import
    /// mappings.
    /// </summary>
    public static MaintainerExportProfile ReturnTemplate() => new(
        "return", 1, "Visszaadás", "active", true, "idea", 1, "Leltár", 1, 7, ["B", "C"], "G", "Megjegyzés", ["F", "G"], ["A", "B", "C", "D", "E"],
        true, "copyOriginalWorkbook", "preserveAndAppend", " - ", false, false, false, false, false, false)
    {
        QuantityColumn = "F",
        Headers = new Dictionary<string, string>(),
        RowDetectionColumns = ["B"]
    };

    /// <summary>
    /// header is the index into HeaderRow that becomes the mapping's expectedHeader.
    /// </summary>
    private static string Map(string field, string column, int header, string kind = "text", string duplicatePolicy = "allow") =>
        $$"""{"targetField":"{{field}}","columnReference":"{{column}}","expectedHeader":"{{HeaderRow[header]}}","valueKind":"{{kind}}","required":true,"valueRequired":false,"decisionStatus":"approved","duplicatePolicy":"{{duplicatePolicy}}"}""";
}
