// Stand-in for the game's server, which is not rebuilt here: tables of rows whose fields are strings,
// loaded from the JSON file named by GAME_SERVER_DATA (none: empty tables). Writes are kept in memory
// and printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Facebook.MiniJSON;

public class GameServer
{
    public Dictionary<string, List<Dictionary<string, string>>> tables = new Dictionary<string, List<Dictionary<string, string>>>();

    public GameServer(string path)
    {
        if(!File.Exists(path))
            return;

        foreach(var table in (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(path)))
            tables[table.Key] = ((List<object>)table.Value).Select(row => ((Dictionary<string, object>)row).ToDictionary(f => f.Key, f => Convert.ToString(f.Value, CultureInfo.InvariantCulture))).ToList();
    }

    List<Dictionary<string, string>> Table(string name)
    {
        if(!tables.ContainsKey(name))
            tables[name] = new List<Dictionary<string, string>>();
        return tables[name];
    }

    /// <summary>
    /// The rows of the given FbIds, as {"Responses":{"table":[rows]}}.
    /// </summary>
    public string Get(string table, IEnumerable<string> fbIds)
    {
        var rows = Table(table).Where(r => r.TryGetValue("FbId", out var id) && fbIds.Contains(id)).ToList();
        return Json.Serialize(new Dictionary<string, object> { ["Responses"] = new Dictionary<string, object> { [table] = rows } });
    }

    /// <summary>
    /// The rows whose field holds the value, as {"Items":[rows]}.
    /// </summary>
    public string Query(string table, string field, string value)
    {
        var rows = Table(table).Where(r => r.TryGetValue(field, out var found) && found == value).ToList();
        return Json.Serialize(new Dictionary<string, object> { ["Items"] = rows });
    }

    /// <summary>
    /// Adds the row; with a key, it replaces the row that has the same value there.
    /// </summary>
    public void Put(string table, Dictionary<string, string> row, string key = null)
    {
        if(key != null)
            Table(table).RemoveAll(r => r.TryGetValue(key, out var found) && found == row[key]);
        Table(table).Add(row);
        Console.WriteLine("GameServer " + table + " <- " + Json.Serialize(row));
    }
}
