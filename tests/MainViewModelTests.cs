/*
 * Tests the view model's loads against the in-process catalog service, which is reached by routing
 * web requests through it as a proxy. Each test starts a load, then spins for up to nine seconds
 * until the collections reach the expected counts. It then compares a compact string of ids,
 * genres and languages with the expected slice of the fixture. A second test sends requests
 * through port 1, where they are expected to fail, and checks the debug output for one failure
 * message per collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using NetflixBrowser.ViewModels;
using NetflixModel;
using Xunit;

public class MainViewModelTests
{
    /// <summary>
    /// Ratings fall from 29 at i=0 to 0 at i=29, while i=30, 31 and 32 get 32, 31 and 30. These
    /// three highest-rated titles are the only series, the only 2009 release and the only one
    /// without a DVD. So expecting t0 to t19 as top titles and t29 down to t20 as new ones holds
    /// only if all three are excluded.
    /// </summary>
    static readonly Title[] Titles = Enumerable.Range(0, 33).Select(i => new Title
    {
        Id = "t" + i, Type = i == 30 ? "Series" : "Movie", ReleaseYear = i == 31 ? 2009 : 2010, AverageRating = (62 - i) % 33,
        Dvd = new Availability { Available = i != 32, AvailableFrom = new DateTime(2010, 1, 1).AddDays(i) },
        Genres = new List<Genre> { new Genre { Name = "g" + i % 3 } }, Languages = new List<Language> { new Language { Name = "l" + i % 2 } }
    }).ToArray();
    readonly MainViewModel viewModel = new MainViewModel();

    static MainViewModelTests()
    {
        CatalogService.Serve(new Catalog { Titles = Titles, Genres = Titles.Take(3).SelectMany(t => t.Genres).ToArray() }, 8766);
    }

    static string State(IEnumerable<Title> titles, IEnumerable<Genre> genres)
    {
        // Title t0, for example, becomes "t0g0l0", and genres are appended by name.
        return string.Join(" ", titles.Select(t => t.Id + t.Genres[0].Name + t.Languages[0].Name).Concat(genres.Select(g => g.Name)));
    }

    [Theory]
    [InlineData("LoadTopTitles", 20, 0, 0)]
    [InlineData("LoadNewTitles", 0, 10, 0)]
    [InlineData("LoadGenres", 0, 0, 3)]
    [InlineData("LoadData", 20, 10, 3)]
    public void LoadFillsItsCollections(string load, int topTitles, int newTitles, int genres)
    {
        // The proxy is static state, so each test sets it before loading.
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 8766);
        typeof(MainViewModel).GetMethod(load).Invoke(viewModel, null);
        Assert.True(SpinWait.SpinUntil(() => viewModel.IsDataLoaded && viewModel.TopTitles.Count == topTitles
            && viewModel.NewTitles.Count == newTitles && viewModel.Genres.Count == genres, 9000));
        Assert.Equal(State(Titles.Take(topTitles).Concat(Titles.Take(30).Reverse().Take(newTitles)), Titles.Take(genres).SelectMany(t => t.Genres)),
            State(viewModel.TopTitles.Concat(viewModel.NewTitles), viewModel.Genres));
    }

    [Fact]
    public void FailedLoadsLeaveTheCollectionsEmptyAndNameThem()
    {
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 1);
        var output = new StringWriter();
        Debug.Listeners.Add(new TextWriterTraceListener(output));
        viewModel.LoadData();
        Assert.True(SpinWait.SpinUntil(() => new[] { "TopTitles", "NewTitles", "Genres" }.All(name => output.ToString().Contains("Requesting " + name + " failed.")), 9000));
        Assert.False(viewModel.IsDataLoaded);
        Assert.Equal("", State(viewModel.TopTitles.Concat(viewModel.NewTitles), viewModel.Genres));
    }
}
