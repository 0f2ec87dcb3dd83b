// Stand-in for the OData catalog service: answers Atom feeds from a catalog file.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using NetflixModel;

public class Catalog
{
    public Title[] Titles { get; set; }
    public Genre[] Genres { get; set; }
}

public static class CatalogService
{
    static readonly XNamespace Atom = "http://www.w3.org/2005/Atom", Data = "http://schemas.microsoft.com/ado/2007/08/dataservices",
        Metadata = Data.NamespaceName + "/metadata";

    public static void Main(string[] args)
    {
        Serve((Catalog)new XmlSerializer(typeof(Catalog)).Deserialize(File.OpenRead(args[0])), int.Parse(args[1]));
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Serve(Catalog catalog, int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://+:" + port + "/");
        listener.Start();
        ThreadPool.QueueUserWorkItem(delegate
        {
            while (true)
            {
                var context = listener.GetContext();
                var query = context.Request.QueryString;
                var set = context.Request.Url.Segments.Last().TrimEnd('(', ')');
                var items = ((IEnumerable)typeof(Catalog).GetProperty(set).GetValue(catalog)).AsQueryable()
                    .Where((query["$filter"] ?? "true").Replace('/', '.').Replace('\'', '"')).OrderBy((query["$orderby"] ?? "Name").Replace('/', '.'))
                    .Take(query["$top"] == null ? int.MaxValue : int.Parse(query["$top"]));
                context.Response.ContentType = "application/atom+xml";
                Feed(new Uri(context.Request.Url, set), items, query["$expand"] == null ? new string[0] : query["$expand"].Split(','))
                    .Save(context.Response.OutputStream);
                context.Response.Close();
            }
        });
    }

    static XElement Feed(Uri set, IEnumerable items, string[] expand)
    {
        // Feeds and entries here carry only an id, links and content, without the title, updated
        // and author elements that Atom requires and that a data service emits.
        return new XElement(Atom + "feed", items.Cast<object>().Select(item => new XElement(Atom + "entry",
            new XElement(Atom + "id", set + "('" + item.GetType().GetProperties()[0].GetValue(item) + "')"),
            expand.Select(name => new XElement(Atom + "link", new XAttribute("rel", Data.NamespaceName + "/related/" + name),
                new XAttribute("type", "application/atom+xml;type=feed"),
                new XElement(Metadata + "inline", Feed(new Uri(set, name), (IEnumerable)item.GetType().GetProperty(name).GetValue(item), new string[0])))),
            new XElement(Atom + "content", new XAttribute("type", "application/xml"), new XElement(Metadata + "properties", Properties(item))))));
    }

    static IEnumerable Properties(object item)
    {
        return item.GetType().GetProperties().Where(p => !p.PropertyType.IsGenericType).Select(p => new XElement(Data + p.Name,
            p.GetValue(item) is Availability ? Properties(p.GetValue(item)) : p.GetValue(item)));
    }
}
