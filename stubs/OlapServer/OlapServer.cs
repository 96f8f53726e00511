// Stand-in for SQL Server Analysis Services, which can't be had here: a small XMLA-over-HTTP
// server on 127.0.0.1 that the real ADOMD.NET client talks to. It answers each MDX statement
// from a JSON data file, { "statement": { "columns": [[captions]], "rows": [[captions]],
// "cells": [values] } }, with cells in row-major order and no "rows" for a statement with only
// columns; an unknown statement gets an XMLA error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Stubs
{
    public sealed class OlapServer : IDisposable
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Xmla = "urn:schemas-microsoft-com:xml-analysis";
        static readonly XNamespace Rowset = "urn:schemas-microsoft-com:xml-analysis:rowset";
        static readonly XNamespace Empty = "urn:schemas-microsoft-com:xml-analysis:empty";
        static readonly XNamespace MdDataSet = "urn:schemas-microsoft-com:xml-analysis:mddataset";
        static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";
        static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        static readonly XNamespace Sql = "urn:schemas-microsoft-com:xml-sql";

        readonly Dictionary<string, JsonElement> answers = new Dictionary<string, JsonElement>();
        readonly HttpListener listener = new HttpListener();

        public OlapServer(int port, string dataFile)
        {
            using (var data = JsonDocument.Parse(File.ReadAllText(dataFile)))
            {
                foreach (var statement in data.RootElement.EnumerateObject())
                {
                    // Unlike Analysis Services, nothing is parsed or run: a statement is found
                    // only by its exact text after whitespace is collapsed, so any other change in
                    // the MDX the builder writes, even of letter case, misses the data file.
                    answers[Normalize(statement.Name)] = statement.Value.Clone();
                }
            }
            listener.Prefixes.Add($"http://127.0.0.1:{port}/xmla/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (new OlapServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine($"OLAP stand-in on http://127.0.0.1:{args[0]}/xmla");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        static string Normalize(string statement)
        {
            return Regex.Replace(statement, @"\s+", " ").Trim();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                var request = XDocument.Load(context.Request.InputStream);
                var (status, reply) = Answer(request);
                var bytes = Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting));
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        (int, XElement) Answer(XDocument request)
        {
            var requestType = request.Descendants(Xmla + "RequestType").FirstOrDefault();
            if (requestType != null)
            {
                return (200, Envelope(null, "DiscoverResponse", Discover(requestType.Value)));
            }

            var statement = Normalize(request.Descendants(Xmla + "Statement").FirstOrDefault()?.Value ?? "");
            if (statement.Length == 0)
            {
                var session = request.Descendants(Xmla + "BeginSession").Any()
                    ? new XElement(Xmla + "Session", new XAttribute("SessionId", "stand-in"))
                    : null;
                return (200, Envelope(session, "ExecuteResponse", new XElement(Empty + "root")));
            }

            if (!answers.TryGetValue(statement, out var answer))
            {
                return (500, Fault("The stand-in has no answer for the statement: " + statement));
            }
            return (200, Envelope(null, "ExecuteResponse", CellSet(answer)));
        }

        static XElement Envelope(XElement header, string response, XElement root)
        {
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                header == null ? null : new XElement(Soap + "Header", header),
                new XElement(Soap + "Body", new XElement(Xmla + response, new XElement(Xmla + "return", root))));
        }

        static XElement Fault(string description)
        {
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", new XElement(Soap + "Fault",
                    new XElement("faultcode", "XMLAnalysisError.0xc10a0000"),
                    new XElement("faultstring", description),
                    new XElement("detail", new XElement("Error",
                        new XAttribute("ErrorCode", "3238658048"), new XAttribute("Description", description),
                        new XAttribute("Source", "OLAP stand-in"), new XAttribute("HelpFile", ""))))));
        }

        static XElement Discover(string requestType)
        {
            var schema = new XElement(Xsd + "schema", new XAttribute(XNamespace.Xmlns + "xsd", Xsd));
            var root = new XElement(Rowset + "root", schema);
            // Only DISCOVER_DATASOURCES yields a row here. Every other Discover request gets an
            // empty rowset, where Analysis Services returns schema rows.
            if (requestType == "DISCOVER_DATASOURCES")
            {
                schema.Add(new XAttribute("targetNamespace", Rowset.NamespaceName),
                    new XAttribute("elementFormDefault", "qualified"),
                    new XAttribute(XNamespace.Xmlns + "sql", Sql),
                    new XElement(Xsd + "complexType", new XAttribute("name", "row"),
                        new XElement(Xsd + "sequence", new XElement(Xsd + "element",
                            new XAttribute("name", "DataSourceInfo"), new XAttribute("type", "xsd:string"),
                            new XAttribute(Sql + "field", "DataSourceInfo")))));
                root.Add(new XElement(Rowset + "row", new XElement(Rowset + "DataSourceInfo", "stand-in")));
            }
            return root;
        }

        static XElement CellSet(JsonElement answer)
        {
            var axes = new List<JsonElement> { answer.GetProperty("columns") };
            if (answer.TryGetProperty("rows", out var rows))
            {
                axes.Add(rows);
            }

            var axesInfo = new XElement(MdDataSet + "AxesInfo");
            var axesData = new XElement(MdDataSet + "Axes");
            for (int a = 0; a < axes.Count; a++)
            {
                var tuples = axes[a].EnumerateArray().ToArray();
                int positions = tuples.Length == 0 ? 0 : tuples[0].GetArrayLength();
                // Hierarchy names are made up per axis and a member's unique name is just its
                // caption in brackets, unlike Analysis Services, whose unique names carry the
                // dimension and hierarchy.
                axesInfo.Add(new XElement(MdDataSet + "AxisInfo", new XAttribute("name", "Axis" + a),
                    Enumerable.Range(0, positions).Select(p => new XElement(MdDataSet + "HierarchyInfo",
                        new XAttribute("name", $"[Axis{a}].[Hierarchy{p}]"),
                        new XElement(MdDataSet + "UName"), new XElement(MdDataSet + "Caption")))));
                axesData.Add(new XElement(MdDataSet + "Axis", new XAttribute("name", "Axis" + a),
                    new XElement(MdDataSet + "Tuples", tuples.Select(t => new XElement(MdDataSet + "Tuple",
                        t.EnumerateArray().Select(m => new XElement(MdDataSet + "Member",
                            new XElement(MdDataSet + "UName", "[" + m.GetString() + "]"),
                            new XElement(MdDataSet + "Caption", m.GetString()))))))));
            }

            var cells = new XElement(MdDataSet + "CellData");
            int ordinal = 0;
            foreach (var value in answer.GetProperty("cells").EnumerateArray())
            {
                if (value.ValueKind != JsonValueKind.Null)
                {
                    string type = value.ValueKind == JsonValueKind.String ? "xsd:string"
                        : value.TryGetInt32(out _) ? "xsd:int" : "xsd:double";
                    cells.Add(new XElement(MdDataSet + "Cell", new XAttribute("CellOrdinal", ordinal),
                        new XElement(MdDataSet + "Value", new XAttribute(Xsi + "type", type),
                            value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText())));
                }
                ordinal++;
            }

            // Cell info names only Value, so no formatted values are sent; Analysis Services also
            // sends FORMATTED_VALUE by default.
            return new XElement(MdDataSet + "root",
                new XAttribute(XNamespace.Xmlns + "xsi", Xsi), new XAttribute(XNamespace.Xmlns + "xsd", Xsd),
                new XElement(MdDataSet + "OlapInfo", axesInfo,
                    new XElement(MdDataSet + "CellInfo", new XElement(MdDataSet + "Value"))),
                axesData, cells);
        }
    }
}
