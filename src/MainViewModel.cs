/*
 * Loads catalog data from an OData service into observable collections that a UI can bind to.
 * LoadData starts three asynchronous queries through one shared data-service context, and each
 * query fills its own DataServiceCollection. When a load completes without error it sets
 * IsDataLoaded to true. Errors are only written to debug output. The collection and SelectedTitle
 * setters raise PropertyChanged so that bindings refresh.
 */
using System;
using System.ComponentModel;
using System.Data.Services.Client;
using System.Diagnostics;
using System.Linq;
using NetflixModel;

namespace NetflixBrowser.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached, so with no bound view
        /// this does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The single data-service context shared by all three queries; it is created in the
        /// constructor and never replaced.
        /// </summary>
        private readonly NetflixCatalog context;

        /// <summary>
        /// The collections start empty rather than null, so bindings have a source before any load
        /// finishes. The loads fill these same instances in place and never call the private
        /// setters.
        /// </summary>
        private DataServiceCollection<Genre> genres = new DataServiceCollection<Genre>();
        private DataServiceCollection<Title> newTitles = new DataServiceCollection<Title>();
        private Title selectedTitle = new Title();
        private DataServiceCollection<Title> topTitles = new DataServiceCollection<Title>();

        public MainViewModel()
        {
            context =
                new NetflixCatalog(new Uri("http://odata.netflix.com/Catalog/"));
        }

        public Title SelectedTitle
        {
            get
            {
                return selectedTitle;
            }
            private set
            {
                selectedTitle = value;
                OnPropertyChanged("SelectedTitle");
            }
        }

        public DataServiceCollection<Genre> Genres
        {
            get
            {
                return genres;
            }
            private set
            {
                genres = value;
                OnPropertyChanged("Genres");
            }
        }

        public DataServiceCollection<Title> TopTitles
        {
            get
            {
                return topTitles;
            }
            private set
            {
                topTitles = value;
                OnPropertyChanged("TopTitles");
            }
        }

        public DataServiceCollection<Title> NewTitles
        {
            get
            {
                return newTitles;
            }
            private set
            {
                newTitles = value;
                OnPropertyChanged("NewTitles");
            }
        }

        /// <summary>
        /// Set to true by whichever load first completes without error, so true does not mean that
        /// all three loads have finished.
        /// </summary>
        bool isDataLoaded;
        public bool IsDataLoaded
        {
            get
            {
                return isDataLoaded;
            }
            private set
            {
                isDataLoaded = value;
            }
        }

        public void LoadNewTitles()
        {
            // $top limits the result to 10 rows on the server, and Expand brings each title's
            // Genres and Languages back in the same response. Only 2010 movies with a DVD
            // available are kept, with the most recent DVD availability first.
            var newTitlesQuery = from t in context.Titles.AddQueryOption("$top", 10).Expand("Genres").Expand("Languages")
                                 where t.Type == "Movie" && t.ReleaseYear == 2010 && t.Dvd.Available
                                 orderby t.Dvd.AvailableFrom descending
                                 select t;

            newTitles.LoadAsync(newTitlesQuery);

            // Sets IsDataLoaded only on success; a failure leaves the flag as it was and logs the
            // error message.
            newTitles.LoadCompleted += (sender, args) =>
                {
                    if (args.Error != null)
                    {
                        Debug.WriteLine("Requesting NewTitles failed. " + args.Error.Message);
                    }
                    else
                    {
                        IsDataLoaded = true;
                    }
                };
        }

        /// <summary>
        /// Load a set of movie titles (collections of 20 at a time)
        /// </summary>
        public void LoadTopTitles()
        {
            // Uses the same filter as LoadNewTitles but ranks by average rating and caps the
            // result at 20 rows through $top.
            var topTitlesQuery = from t in context.Titles.AddQueryOption("$top", 20).Expand("Genres").Expand("Languages")
                                 where t.Type == "Movie" && t.ReleaseYear == 2010 && t.Dvd.Available
                                 orderby t.AverageRating descending
                                 select t;

            topTitles.LoadAsync(topTitlesQuery);

            topTitles.LoadCompleted += (sender, args) =>
            {
                if (args.Error != null)
                {
                    Debug.WriteLine("Requesting TopTitles failed. " + args.Error.Message);
                }
                else
                {
                    IsDataLoaded = true;
                }
            };
        }

        public void LoadGenres()
        {
            // Unfiltered query with no $top, so it asks for the whole Genres set the service
            // returns.
            var genresQuery = from g in context.Genres
                              select g;

            genres.LoadAsync(genresQuery); 

            genres.LoadCompleted += (sender, args) =>
            {
                if (args.Error != null)
                {
                    Debug.WriteLine("Requesting Genres failed. " + args.Error.Message);
                }
                else
                {
                    IsDataLoaded = true;
                }
            };
        }

        /// <summary>
        /// Each call starts a load and returns at once, so the three results may arrive in any
        /// order.
        /// </summary>
        public void LoadData()
        {
            LoadTopTitles();
            LoadNewTitles();
            LoadGenres();
        }
    }
}
