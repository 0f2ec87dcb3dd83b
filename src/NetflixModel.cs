/*
 * Declares the catalog's entity sets and entity types for the OData client. The context builds one
 * query per entity set, and the entity classes mirror the feed's properties, with keys marked for
 * identity.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Data.Services.Common;

namespace NetflixModel
{
    public class NetflixCatalog : DataServiceContext
    {
        public NetflixCatalog(Uri serviceRoot) : base(serviceRoot)
        {
            // Each name becomes a path segment under the service root, so it must match an entity
            // set the service exposes.
            Titles = CreateQuery<Title>("Titles");
            Genres = CreateQuery<Genre>("Genres");
        }

        public readonly DataServiceQuery<Title> Titles;
        public readonly DataServiceQuery<Genre> Genres;
    }

    [DataServiceKey("Id")]
    public class Title
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public int ReleaseYear { get; set; }
        public double AverageRating { get; set; }
        public Availability Dvd { get; set; }
        public List<Genre> Genres { get; set; }
        public List<Language> Languages { get; set; }
    }

    public class Availability
    {
        public bool Available { get; set; }
        public DateTime AvailableFrom { get; set; }
    }

    [DataServiceKey("Name")]
    public class Genre
    {
        public string Name { get; set; }
    }

    [DataServiceKey("Name")]
    public class Language
    {
        public string Name { get; set; }
    }
}
