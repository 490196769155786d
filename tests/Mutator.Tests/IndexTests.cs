/*
 * Drives the root page end to end in a bUnit context. xUnit builds a fresh instance for each test,
 * so each test registers an HttpClient backed by NamesHandler, renders Pages.Index and clicks
 * through it. The helpers build on each other, StartGame then PlayToCommanders then PlayToGame, so
 * each test starts in the phase it checks. Assertions compare the page's public state, such as
 * CurrentStatus, RolledMap, CurrentMutators and Commanders, with the text it renders, looked up in
 * the same names.json the handler serves.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Mutator.Shared;
using Xunit;

namespace Mutator.Tests
{
    /// <summary>
    /// Plays the root page through its rendered buttons, with names.json served as the browser
    /// would fetch it.
    /// </summary>
    public class IndexTests : BunitContext
    {
        /// <summary>
        /// This is read once per type from the output directory. The handler's replies and the
        /// names the tests expect both come from this one text, so they cannot disagree.
        /// </summary>
        private static readonly string Json = File.ReadAllText("names.json");
        private readonly Names names = JsonSerializer.Deserialize<Names>(Json)!;
        private readonly IRenderedComponent<Pages.Index> cut;

        private class NamesHandler : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Only /names.json gets OK; any other path gets NotFound, though the body is still
                // the same JSON.
                var status = request.RequestUri!.AbsolutePath == "/names.json" ? HttpStatusCode.OK : HttpStatusCode.NotFound;
                return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(Json, Encoding.UTF8, "application/json") });
            }
        }

        public IndexTests()
        {
            // Registered before Render so the page can resolve it. The base address turns a
            // relative names.json into /names.json, the one path the handler accepts.
            Services.AddSingleton(new HttpClient(new NamesHandler()) { BaseAddress = new Uri("http://localhost/") });
            cut = Render<Pages.Index>();
        }

        private Pages.Index Page => cut.Instance;

        /// <summary>
        /// nth counts matches in document order from 0, and too few matches make the index throw.
        /// </summary>
        private void Click(string selector, int nth) => cut.FindAll(selector)[nth].Click();

        /// <summary>
        /// The button's whole text must match exactly; First throws if no button has it.
        /// </summary>
        private void ClickText(string text) => cut.FindAll("button").First(b => b.TextContent == text).Click();

        private string[] Texts(string selector) => cut.FindAll(selector).Select(e => e.TextContent).ToArray();

        private void StartGame()
        {
            ClickText("开始游戏");
            // The click's work may finish after Click returns, so WaitForAssertion re-checks after
            // each render until three map buttons exist or its timeout fails the test.
            cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll(".card button").Count));
        }

        private void PlayToCommanders()
        {
            StartGame();
            // Picks the second map, then runs the four mutator steps with buttons 0, 1, 2, 0 (step
            // % 3), which ends in ChoosingCommander.
            Click(".card button", 1);
            for (int step = 0; step < 4; step++)
            {
                Click(".btn-group button", step % 3);
            }
        }

        private void PlayToGame()
        {
            PlayToCommanders();
            // Button 1 on the first commander page, then button 3 on the second, leads to
            // GameBegin.
            Click(".btn-group button", 1);
            Click(".btn-group button", 3);
        }

        [Fact]
        public void StartOffersThreeDistinctMaps()
        {
            StartGame();

            Assert.Equal(Pages.Index.Status.ChoosingMap, Page.CurrentStatus);
            Assert.Equal(3, Page.RolledMap.Distinct().Count());
            Assert.All(Page.RolledMap, id => Assert.InRange(id, 1, names.Maps.Length));
            // Map id n is shown as Maps[n - 1], and the titles keep the rolled order.
            Assert.Equal(Page.RolledMap.Select(id => names.Maps[id - 1]), Texts(".card-title"));
            Assert.Equal(Page.RolledMap.Select(id => names.MapDescription[id - 1]), Texts(".card-text"));
        }

        [Fact]
        public void PickingAMapAddsTheFreeMutatorAndOffersThree()
        {
            StartGame();
            int picked = Page.RolledMap[1];

            Click(".card button", 1);

            Assert.Equal(picked, Page.CurrentMap);
            Assert.Equal(new[] { names.Maps[picked - 1] }, Texts(".card-title"));
            Assert.Empty(cut.FindAll(".card button"));
            int free = Assert.Single(Page.CurrentMutators);
            // Twelve distinct ids cover four steps of three, and none of them repeats the free
            // mutator.
            Assert.Equal(12, Page.CurrentRolledMutators.Distinct().Count());
            Assert.DoesNotContain(free, Page.CurrentRolledMutators);
            Assert.Equal(new[] { names.Mutators[free] }, Texts("li"));
            Assert.Equal(Page.CurrentRolledMutators.Take(3).Select(id => names.Mutators[id]), Texts(".btn-group button"));
            Assert.Contains("不想要", cut.Markup);
        }

        [Fact]
        public void FourMutatorStepsDropKeepDropKeep()
        {
            StartGame();
            Click(".card button", 0);
            // offered is shown three at a time: [0..2], [3..5], [6..8], [9..11]. Drop steps keep
            // the two unclicked ids and keep steps keep the clicked one, so 1 free + 2 + 1 + 2 + 1
            // gives the 7 checked below.
            int[] offered = Page.CurrentRolledMutators;

            Click(".btn-group button", 0);
            Assert.Equal(new[] { offered[1], offered[2] }, Page.CurrentMutators.Skip(1));
            Assert.Contains("想要", cut.Markup);
            Assert.DoesNotContain("不想要", cut.Markup);
            Click(".btn-group button", 2);
            Assert.Equal(offered[5], Page.CurrentMutators.Last());
            Click(".btn-group button", 1);
            // Skip(4) passes the free mutator and the three ids kept so far; clicking 1 of
            // offered[6..8] keeps 6 and 8.
            Assert.Equal(new[] { offered[6], offered[8] }, Page.CurrentMutators.Skip(4));
            Click(".btn-group button", 0);

            Assert.Equal(offered[9], Page.CurrentMutators.Last());
            Assert.Equal(7, Page.CurrentMutators.Distinct().Count());
            Assert.Equal(Page.CurrentMutators.Select(id => names.Mutators[id]), Texts("li"));
            Assert.Equal(Pages.Index.Status.ChoosingCommander, Page.CurrentStatus);
        }

        [Fact]
        public void OneCommanderFromEachPage()
        {
            PlayToCommanders();
            int[] rolled = Page.RolledCommanders;
            Assert.Equal(8, rolled.Distinct().Count());
            // Commander ids start at 1, so entry 0 of Commanders is never rolled.
            Assert.All(rolled, id => Assert.InRange(id, 1, names.Commanders.Length - 1));
            Assert.Equal(rolled.Take(4).Select(id => names.Commanders[id]), Texts(".btn-group button"));

            Click(".btn-group button", 1);
            // The eight ids split into two pages of four, so buttons 1 then 3 pick rolled[1] and
            // rolled[7].
            Assert.Equal(rolled.Skip(4).Select(id => names.Commanders[id]), Texts(".btn-group button"));
            Click(".btn-group button", 3);

            Assert.Equal(new[] { rolled[1], rolled[7] }, Page.Commanders);
            Assert.Equal(Pages.Index.Status.GameBegin, Page.CurrentStatus);
            Assert.Contains("GL,HF", cut.Markup);
            Assert.Equal(names.Maps[Page.CurrentMap - 1], cut.Find(".card-title").TextContent);
            // Once the game begins, the list shows the mutators followed by the two commanders.
            Assert.Equal(Page.CurrentMutators.Select(id => names.Mutators[id]).Concat(new[] { names.Commanders[rolled[1]], names.Commanders[rolled[7]] }), Texts("li"));
        }

        [Theory]
        [InlineData("赢了", "1:0", "胜利")]
        [InlineData("输了", "0:1", "失败")]
        public void ResultScoresTheBannerAndShowsThePicks(string button, string score, string verdict)
        {
            PlayToGame();
            var picks = Texts("li");

            ClickText(button);

            Assert.Contains($"目前指挥官 {score} 埃蒙", cut.Find(".alert").TextContent);
            Assert.Equal(verdict, cut.Find("h3").TextContent);
            Assert.Equal(picks, Texts("li"));
            Assert.Equal(Pages.Index.Status.Empty, Page.CurrentStatus);
        }

        [Fact]
        public void PlayAgainRollsNewMapsAndKeepsTheScore()
        {
            PlayToGame();
            int[] firstMaps = Page.RolledMap;
            ClickText("赢了");

            ClickText("乘胜追击，再来一把");

            Assert.Equal(Pages.Index.Status.ChoosingMap, Page.CurrentStatus);
            // NotSame checks for a new array, not new values, since a fresh roll could repeat the
            // same maps.
            Assert.NotSame(firstMaps, Page.RolledMap);
            Assert.Equal(Page.RolledMap.Select(id => names.Maps[id - 1]), Texts(".card-title"));
            Assert.Empty(Page.Commanders);
            Assert.Empty(Page.CurrentMutators);
            // The won game's score carries into the next round.
            Assert.Contains("目前指挥官 1:0 埃蒙", cut.Find(".alert").TextContent);
        }
    }
}
