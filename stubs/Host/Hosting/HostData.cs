// Stand-in for the host platform's database: one in-memory list per entity type, loaded at start from data.json,
// with the resource strings and settings of the same file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nop.Core;

namespace Host
{
    public static class HostData
    {
        private static readonly Dictionary<Type, IList> tables = new Dictionary<Type, IList>();
        public static Dictionary<string, string> Resources { get; private set; } = new Dictionary<string, string>();
        public static Dictionary<string, JToken> Settings { get; private set; } = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);

        private static IEnumerable<Type> EntityTypes => typeof(HostData).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(BaseEntity)) && !t.IsAbstract);

        public static List<T> Table<T>() where T : BaseEntity => (List<T>)Table(typeof(T));

        private static IList Table(Type type)
        {
            lock (tables)
            {
                if (!tables.TryGetValue(type, out var table))
                    tables[type] = table = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                return table;
            }
        }

        /// <summary>Gives the entity the next Id, stores it and fills its navigation properties.</summary>
        public static T Insert<T>(T entity) where T : BaseEntity
        {
            var table = Table<T>();
            lock (table)
            {
                entity.Id = table.Count == 0 ? 1 : table.Max(e => e.Id) + 1;
                table.Add(entity);
            }
            return Link(entity);
        }

        public static void Delete<T>(T entity) where T : BaseEntity
        {
            var table = Table<T>();
            lock (table) table.RemoveAll(e => e.Id == entity.Id);
        }

        /// <summary>Sets each entity-typed property X from the XId property beside it.</summary>
        public static T Link<T>(T entity) where T : BaseEntity
        {
            foreach (var navigation in entity.GetType().GetProperties().Where(p => p.PropertyType.IsSubclassOf(typeof(BaseEntity)) && p.CanWrite))
            {
                var key = entity.GetType().GetProperty(navigation.Name + "Id");
                if (key == null) continue;
                var id = key.GetValue(entity) as int?;
                navigation.SetValue(entity, id == null ? null : Table(navigation.PropertyType).Cast<BaseEntity>().FirstOrDefault(e => e.Id == id));
            }
            return entity;
        }

        /// <summary>A settings object whose properties come from "typename.property" keys.</summary>
        public static object LoadSettings(Type type)
        {
            var settings = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
                if (Settings.TryGetValue(type.Name + "." + property.Name, out var value))
                    property.SetValue(settings, value.ToObject(property.PropertyType));
            return settings;
        }

        /// <summary>Reads data.json: "Resources" and "Settings" objects, and one array per entity type name.</summary>
        public static void Load(string path)
        {
            var data = JObject.Parse(File.ReadAllText(path));
            Resources = data["Resources"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>();
            Settings = new Dictionary<string, JToken>(data["Settings"]?.ToObject<Dictionary<string, JToken>>() ?? new Dictionary<string, JToken>(), StringComparer.OrdinalIgnoreCase);
            var serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new RelativeDateConverter() } });
            lock (tables) tables.Clear();
            foreach (var type in EntityTypes)
                if (data[type.Name] is JArray rows)
                    foreach (var row in rows)
                        Table(type).Add(row.ToObject(type, serializer));
            foreach (var type in EntityTypes)
                foreach (BaseEntity entity in Table(type))
                    Link(entity);
        }
    }

    /// <summary>
    /// Dates in data.json may be written relative to the start: "today", "now", each followed by offsets such as
    /// "+2d", "-3h", "+30m", then an optional time of day " HH:mm" (e.g. "today-1d 09:30"). Other dates as usual.
    /// </summary>
    public class RelativeDateConverter : JsonConverter
    {
        private static readonly Regex Relative = new Regex(@"^(today|now)((?:[+-]\d+[dhm])*)(?: (\d\d):(\d\d))?$");

        public override bool CanConvert(Type objectType) => objectType == typeof(DateTime) || objectType == typeof(DateTime?);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            if (reader.TokenType == JsonToken.Date) return (DateTime)reader.Value;
            var text = (string)reader.Value;
            var match = Relative.Match(text);
            if (!match.Success) return DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
            var date = match.Groups[1].Value == "today" ? DateTime.Today : DateTime.Now;
            foreach (Match offset in Regex.Matches(match.Groups[2].Value, @"([+-]\d+)([dhm])"))
            {
                var amount = int.Parse(offset.Groups[1].Value);
                date = offset.Groups[2].Value == "d" ? date.AddDays(amount) : offset.Groups[2].Value == "h" ? date.AddHours(amount) : date.AddMinutes(amount);
            }
            if (match.Groups[3].Success)
                date = date.Date.AddHours(int.Parse(match.Groups[3].Value)).AddMinutes(int.Parse(match.Groups[4].Value));
            return date;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => serializer.Serialize(writer, value);
    }
}
