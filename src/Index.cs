/*
 * Runs a small browser game at the site root as a Blazor component that leads the player through a
 * fixed series of random draws and then records the outcome. Start loads the Names lookup tables
 * from /names.json. ChooseMap, UseMap, ChooseMutator and ChooseCommander each then move
 * CurrentStatus one stage forward, and BuildRenderTree switches on that status and wires its
 * buttons back to those methods. The rolled arrays hold ids that index Names' tables, and the
 * counters CurrentIndex and CurrentCommanderIndex pick which slice of each array is on screen. Win
 * and Lose add to a score and show a summary, and CleanUp empties the picks and starts a new draw
 * while the scores carry over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Mutator.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Mutator.Pages
{
    [Route("/")]
    public class Index : ComponentBase
    {
        /// <summary>
        /// Injected by the framework and used only by Start to fetch the name tables.
        /// </summary>
        [Inject]
        public HttpClient Http { get; set; } = null!;
        /// <summary>
        /// Stages in the order a game passes through them. Empty is the result screen after Win or
        /// Lose; before the first Start the page is governed by IsStarted instead.
        /// </summary>
        public enum Status
        {
            Empty,
            ChoosingMap,
            ChoosingMutator,
            ChoosingCommander,
            GameBegin
        }
        public Status CurrentStatus { get; set; }
        /// <summary>
        /// Set only by Start and never reset, so the start button appears once per component
        /// instance.
        /// </summary>
        public bool IsStarted { get; set; }
        /// <summary>
        /// Commander ids picked in ChooseCommander, two per game; CleanUp empties the list.
        /// </summary>
        public List<int> Commanders { get; } = new List<int>();
        /// <summary>
        /// Eight distinct commander ids, offered in two blocks of four.
        /// </summary>
        public int[] RolledCommanders { get; set; } = null!;
        public Names Names { get; set; } = null!;
        /// <summary>
        /// Mutator ids kept for the game: one forced pick from UseMap plus 2, 1, 2 and 1 from the
        /// four ChooseMutator rounds, seven in total.
        /// </summary>
        public List<int> CurrentMutators { get; } = new List<int>();
        public bool LastWin { get; set; }
        public int[] RolledMap { get; set; } = null!;
        public int CurrentMap { get; set; }
        public int CommanderScore { get; set; }
        public int AmonScore { get; set; }
        /// <summary>
        /// After UseMap this holds 12 shuffled ids, offered three at a time from CurrentIndex.
        /// </summary>
        public int[] CurrentRolledMutators { get; set; } = null!;
        /// <summary>
        /// Block of RolledCommanders on screen: 0 or 1 while choosing; reaching 2 ends the
        /// commander stage.
        /// </summary>
        public int CurrentCommanderIndex = 0;
        /// <summary>
        /// Offset of the first of the three offered mutators; it takes the values 0, 3, 6 and 9,
        /// and ends at 12 after the last round.
        /// </summary>
        public int CurrentIndex = 0;
        /// <summary>
        /// Rounds at offsets 0 and 6 are rejection rounds, where the two unclicked mutators are
        /// kept; at 3 and 9 the clicked one is kept.
        /// </summary>
        public bool ChoosingTwo => CurrentIndex is 0 or 6;

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders;
        /// new frames need their own unused constant numbers, not computed ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h1>小游戏：谁是非酋</h1>\r\n\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "alert alert-primary");
            builder.AddAttribute(3, "role", "alert");
            builder.AddMarkupContent(4, "\r\n    这里是UNN带来的现场报道，目前指挥官 ");
            builder.AddContent(5, CommanderScore);
            builder.AddContent(6, ":");
            builder.AddContent(7, AmonScore);
            builder.AddMarkupContent(8, " 埃蒙。他们能赢吗？照我看，悬。\r\n");
            builder.CloseElement();

            // The early return matters: the branches below dereference Names and the rolled
            // arrays, which stay null until Start and the first map roll have run.
            if (!IsStarted)
            {
                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "type", "button");
                builder.AddAttribute(11, "class", "btn btn-primary");
                // The callback is created with this component as receiver, so it re-renders after
                // the handler, including once Start's task completes.
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Start));
                builder.AddMarkupContent(13, "开始游戏");
                builder.CloseElement();
                return;
            }

            switch (CurrentStatus)
            {
                // Result screen: a heading for the last outcome, the game's map, mutators and
                // commanders, and a button that calls CleanUp. The two button branches differ only
                // in label.
                case Status.Empty:
                    if (LastWin)
                    {
                        builder.AddMarkupContent(14, "<h3>胜利</h3>");
                    }
                    else
                    {
                        builder.AddMarkupContent(15, "<h3>失败</h3>");
                    }
                    builder.OpenComponent<MapView>(16);
                    builder.AddAttribute(17, "Index", CurrentMap);
                    builder.AddAttribute(18, "Names", this.Names);
                    builder.AddAttribute(19, "IsPure", true);
                    builder.CloseComponent();
                    builder.AddMarkupContent(20, "\r\n            ");
                    builder.OpenComponent<Mutators>(21);
                    builder.AddAttribute(22, "Names", this.Names);
                    builder.AddAttribute(23, "MutatorIndex", CurrentMutators);
                    builder.CloseComponent();
                    builder.AddMarkupContent(24, "\r\n            ");
                    builder.OpenComponent<Commander>(25);
                    builder.AddAttribute(26, "Names", this.Names);
                    builder.AddAttribute(27, "CommanderIndex", Commanders);
                    builder.CloseComponent();
                    if (LastWin)
                    {
                        builder.OpenElement(28, "button");
                        builder.AddAttribute(29, "type", "button");
                        builder.AddAttribute(30, "class", "btn btn-primary");
                        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CleanUp));
                        builder.AddMarkupContent(32, "乘胜追击，再来一把");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(33, "button");
                        builder.AddAttribute(34, "type", "button");
                        builder.AddAttribute(35, "class", "btn btn-primary");
                        builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CleanUp));
                        builder.AddMarkupContent(37, "不服，再来一把");
                        builder.CloseElement();
                    }
                    break;
                // Each MapView callback captures a literal slot 0, 1 or 2, so UseMap receives the
                // position in RolledMap, not the map id.
                case Status.ChoosingMap:
                    builder.AddMarkupContent(38, "<p>埃蒙为你准备了几张地图,选一张喜欢的吧!</p>\r\n            ");
                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "container");
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "row");
                    builder.OpenComponent<MapView>(43);
                    builder.AddAttribute(44, "Index", RolledMap[0]);
                    builder.AddAttribute(45, "Names", this.Names);
                    builder.AddAttribute(46, "Callback", new Action(() => UseMap(0)));
                    builder.CloseComponent();
                    builder.AddMarkupContent(47, "\r\n                    ");
                    builder.OpenComponent<MapView>(48);
                    builder.AddAttribute(49, "Index", RolledMap[1]);
                    builder.AddAttribute(50, "Names", this.Names);
                    builder.AddAttribute(51, "Callback", new Action(() => UseMap(1)));
                    builder.CloseComponent();
                    builder.AddMarkupContent(52, "\r\n                    ");
                    builder.OpenComponent<MapView>(53);
                    builder.AddAttribute(54, "Index", RolledMap[2]);
                    builder.AddAttribute(55, "Names", this.Names);
                    builder.AddAttribute(56, "Callback", new Action(() => UseMap(2)));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
                case Status.ChoosingMutator:
                    builder.OpenComponent<MapView>(57);
                    builder.AddAttribute(58, "Index", CurrentMap);
                    builder.AddAttribute(59, "Names", this.Names);
                    builder.AddAttribute(60, "IsPure", true);
                    builder.CloseComponent();
                    builder.AddMarkupContent(61, "\r\n            ");
                    builder.OpenComponent<Mutators>(62);
                    builder.AddAttribute(63, "Names", this.Names);
                    builder.AddAttribute(64, "MutatorIndex", CurrentMutators);
                    builder.CloseComponent();
                    // The prompt flips with ChoosingTwo; in rejection rounds the clicked mutator
                    // is the one discarded.
                    if (ChoosingTwo)
                    {
                        builder.AddMarkupContent(65, "<p>从三个因子中选择一个你<strong>不想要</strong>的。</p>");
                    }
                    else
                    {
                        builder.AddMarkupContent(66, "<p>从三个因子中选择一个你<strong>想要</strong>的。</p>");
                    }
                    builder.OpenElement(67, "div");
                    builder.AddAttribute(68, "class", "btn-group");
                    builder.AddAttribute(69, "role", "group");
                    builder.OpenElement(70, "button");
                    builder.AddAttribute(71, "type", "button");
                    // The lambdas pass a slot 0 to 2 relative to CurrentIndex; ChooseMutator adds
                    // CurrentIndex itself.
                    builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseMutator(0)));
                    builder.AddAttribute(73, "class", "btn btn-outline-primary");
                    // CurrentRolledMutators holds ids, and Names.Mutators maps each id to its
                    // display name.
                    builder.AddContent(74, Names.Mutators[CurrentRolledMutators[CurrentIndex]]);
                    builder.CloseElement();
                    builder.AddMarkupContent(75, "\r\n                ");
                    builder.OpenElement(76, "button");
                    builder.AddAttribute(77, "type", "button");
                    builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseMutator(1)));
                    builder.AddAttribute(79, "class", "btn btn-outline-primary");
                    builder.AddContent(80, Names.Mutators[CurrentRolledMutators[CurrentIndex + 1]]);
                    builder.CloseElement();
                    builder.AddMarkupContent(81, "\r\n                ");
                    builder.OpenElement(82, "button");
                    builder.AddAttribute(83, "type", "button");
                    builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseMutator(2)));
                    builder.AddAttribute(85, "class", "btn btn-outline-primary");
                    builder.AddContent(86, Names.Mutators[CurrentRolledMutators[CurrentIndex + 2]]);
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
                // Shows the commanders picked so far above four candidates from the current block.
                case Status.ChoosingCommander:
                    builder.OpenComponent<MapView>(87);
                    builder.AddAttribute(88, "Index", CurrentMap);
                    builder.AddAttribute(89, "Names", this.Names);
                    builder.AddAttribute(90, "IsPure", true);
                    builder.CloseComponent();
                    builder.AddMarkupContent(91, "\r\n            ");
                    builder.OpenComponent<Mutators>(92);
                    builder.AddAttribute(93, "Names", this.Names);
                    builder.AddAttribute(94, "MutatorIndex", CurrentMutators);
                    builder.CloseComponent();
                    builder.AddMarkupContent(95, "\r\n            ");
                    builder.OpenComponent<Commander>(96);
                    builder.AddAttribute(97, "Names", this.Names);
                    builder.AddAttribute(98, "CommanderIndex", Commanders);
                    builder.CloseComponent();
                    builder.AddMarkupContent(99, "<p>从四个指挥官中选择一个你<strong>想要</strong>的。</p>");
                    builder.OpenElement(100, "div");
                    builder.AddAttribute(101, "class", "btn-group");
                    builder.AddAttribute(102, "role", "group");
                    builder.OpenElement(103, "button");
                    builder.AddAttribute(104, "type", "button");
                    builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseCommander(0)));
                    builder.AddAttribute(106, "class", "btn btn-outline-primary");
                    // With CurrentCommanderIndex 0 the buttons read RolledCommanders[0] to [3];
                    // with 1 they read [4] to [7].
                    builder.AddContent(107, Names.Commanders[RolledCommanders[CurrentCommanderIndex * 4]]);
                    builder.CloseElement();
                    builder.AddMarkupContent(108, "\r\n                ");
                    builder.OpenElement(109, "button");
                    builder.AddAttribute(110, "type", "button");
                    builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseCommander(1)));
                    builder.AddAttribute(112, "class", "btn btn-outline-primary");
                    builder.AddContent(113, Names.Commanders[RolledCommanders[CurrentCommanderIndex * 4 + 1]]);
                    builder.CloseElement();
                    builder.AddMarkupContent(114, "\r\n                ");
                    builder.OpenElement(115, "button");
                    builder.AddAttribute(116, "type", "button");
                    builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseCommander(2)));
                    builder.AddAttribute(118, "class", "btn btn-outline-primary");
                    builder.AddContent(119, Names.Commanders[RolledCommanders[CurrentCommanderIndex * 4 + 2]]);
                    builder.CloseElement();
                    builder.AddMarkupContent(120, "\r\n                ");
                    builder.OpenElement(121, "button");
                    builder.AddAttribute(122, "type", "button");
                    builder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseCommander(3)));
                    builder.AddAttribute(124, "class", "btn btn-outline-primary");
                    builder.AddContent(125, Names.Commanders[RolledCommanders[CurrentCommanderIndex * 4 + 3]]);
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
                // Final setup screen; its two buttons record the result through Win or Lose.
                case Status.GameBegin:
                    builder.OpenComponent<MapView>(126);
                    builder.AddAttribute(127, "Index", CurrentMap);
                    builder.AddAttribute(128, "Names", this.Names);
                    builder.AddAttribute(129, "IsPure", true);
                    builder.CloseComponent();
                    builder.AddMarkupContent(130, "\r\n            ");
                    builder.OpenComponent<Mutators>(131);
                    builder.AddAttribute(132, "Names", this.Names);
                    builder.AddAttribute(133, "MutatorIndex", CurrentMutators);
                    builder.CloseComponent();
                    builder.AddMarkupContent(134, "\r\n            ");
                    builder.OpenComponent<Commander>(135);
                    builder.AddAttribute(136, "Names", this.Names);
                    builder.AddAttribute(137, "CommanderIndex", Commanders);
                    builder.CloseComponent();
                    builder.AddMarkupContent(138, "\r\n            ");
                    builder.AddMarkupContent(139, "<h4>GL,HF! 干死埃蒙！</h4>\r\n            ");
                    builder.OpenElement(140, "button");
                    builder.AddAttribute(141, "class", "btn btn-success");
                    builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Win));
                    builder.AddMarkupContent(143, "赢了");
                    builder.CloseElement();
                    builder.AddMarkupContent(144, "\r\n            ");
                    builder.OpenElement(145, "button");
                    builder.AddAttribute(146, "class", "btn btn-danger");
                    builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Lose));
                    builder.AddMarkupContent(148, "输了");
                    builder.CloseElement();
                    break;
            }
        }

        /// <summary>
        /// Names is loaded before anything else because ChooseMap reads Names.Maps.Length.
        /// IsStarted is set only after the await, so any render during the download still shows the
        /// start button.
        /// </summary>
        public async Task Start()
        {
            Names = await Http.GetFromJsonAsync<Names>("/names.json");
            // Logs the number of map descriptions to the console; the null-conditional operators
            // keep this line from throwing if Names or that field is null.
            Console.WriteLine(Names?.MapDescription?.Length);
            IsStarted = true;
            ChooseMap();
        }

        public void ChooseMap()
        {
            Random rng = new();
            CurrentStatus = Status.ChoosingMap;
            // Range(1, Maps.Length) yields ids 1 through Maps.Length, ordering by random keys
            // shuffles them, and Take(3) keeps three distinct ids. With five maps, for example,
            // three of 1 to 5 are offered. The render reads RolledMap[0] to [2], so at least three
            // maps are needed.
            RolledMap = Enumerable.Range(1, Names.Maps.Length).OrderBy(_ => rng.Next()).Take(3).ToArray();
        }

        public void UseMap(int id)
        {
            // id is the slot 0 to 2 clicked on the map screen, translated here to the map id.
            CurrentMap = RolledMap[id];
            Random rng = new();
            // Draws 15 distinct ids from 1 through Mutators.Length - 1, so id 0 is never drawn,
            // then sorts them descending so the highest come first. If the leading three are 40,
            // 37 and 33, they are the largest of this draw.
            CurrentRolledMutators = Enumerable.Range(1, Names.Mutators.Length - 1).OrderBy(_ => rng.Next()).Take(15).OrderByDescending(i => i).ToArray();
            // rng.Next(0, 2) yields 0 or 1, so the forced mutator is one of the two highest drawn
            // ids: 40 or 37 in the example.
            CurrentMutators.Add(CurrentRolledMutators[rng.Next(0, 2)]);
            // Skip(3) drops the top three, including the forced pick, so none of them can be
            // offered again. The remaining 12 are reshuffled and become four groups of three for
            // the rounds.
            CurrentRolledMutators = CurrentRolledMutators.Skip(3).OrderBy(_ => rng.Next()).ToArray();
            // Reset here because the previous game left CurrentIndex at 12.
            CurrentIndex = 0;
            CurrentStatus = Status.ChoosingMutator;
        }

        public void ChooseMutator(int index)
        {
            // In a rejection round the two slots other than index are kept; for example, clicking
            // slot 1 at offset 6 adds entries 6 and 8.
            if (ChoosingTwo)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (i != index)
                    {
                        CurrentMutators.Add(CurrentRolledMutators[CurrentIndex + i]);
                    }
                }
            } else
            {
                CurrentMutators.Add(CurrentRolledMutators[CurrentIndex + index]);
            }
            // Offset 9 is the last of the four groups, so the commanders are rolled here. The
            // increment below still runs and leaves CurrentIndex at 12, which no render reads once
            // the status has moved on.
            if (CurrentIndex == 9)
            {
                Random rng = new();
                CurrentCommanderIndex = 0;
                // Eight distinct ids from 1 through Commanders.Length - 1, so id 0 is never
                // offered; the render splits them into two blocks of four.
                RolledCommanders = Enumerable.Range(1, Names.Commanders.Length - 1).OrderBy(_ => rng.Next()).Take(8).ToArray();
                CurrentStatus = Status.ChoosingCommander;
            }
            CurrentIndex += 3;
        }

        public void ChooseCommander(int index)
        {
            // index is 0 to 3 within the current block; in the second round, index 2 picks
            // RolledCommanders[6].
            Commanders.Add(RolledCommanders[index + CurrentCommanderIndex * 4]);
            CurrentCommanderIndex++;
            // Two picks complete the commander stage.
            if (CurrentCommanderIndex == 2)
            {
                CurrentStatus = Status.GameBegin;
            }
        }

        /// <summary>
        /// Scores live on the component and CleanUp leaves them, so they accumulate across games.
        /// </summary>
        public void Win()
        {
            CommanderScore++;
            LastWin = true;
            CurrentStatus = Status.Empty;
        }

        public void Lose()
        {
            AmonScore++;
            LastWin = false;
            CurrentStatus = Status.Empty;
        }

        /// <summary>
        /// Clears both pick lists so the next game starts empty. CurrentIndex is reset in UseMap,
        /// CurrentCommanderIndex in ChooseMutator, and ChooseMap replaces RolledMap and sets the
        /// status; scores and LastWin are left as they are.
        /// </summary>
        public void CleanUp()
        {
            Commanders.Clear();
            CurrentMutators.Clear();  
            ChooseMap();
        }
    }
}
