/*
 * Loads the view model's top titles, new titles and genres, waits for all three loads, then prints
 * each title's details and the genre names.
 */
using System;
using System.Linq;
using System.Threading;
using NetflixBrowser.ViewModels;

static class Program
{
    static void Main()
    {
        var viewModel = new MainViewModel();
        var loads = new CountdownEvent(3);
        viewModel.LoadData();
        viewModel.TopTitles.LoadCompleted += delegate { loads.Signal(); };
        viewModel.NewTitles.LoadCompleted += delegate { loads.Signal(); };
        viewModel.Genres.LoadCompleted += delegate { loads.Signal(); };
        // Waits for three signals or 60 seconds; the result is not checked, so printing also goes
        // ahead after a timeout.
        loads.Wait(60000);
        foreach (var title in viewModel.TopTitles.Concat(viewModel.NewTitles))
        {
            Console.WriteLine("{0} ({1}, {2:d}) {3}; {4}", title.Name, title.AverageRating, title.Dvd.AvailableFrom,
                string.Join(", ", title.Genres.Select(g => g.Name)), string.Join(", ", title.Languages.Select(l => l.Name)));
        }
        Console.WriteLine(string.Join(", ", viewModel.Genres.Select(g => g.Name)));
    }
}
