/*
 * Builds the list of MCP tools this app advertises and runs the calls made against it.
 * BuildToolList makes JSON descriptors through Tool, Props and Prop. It always lists a status tool
 * and the file, note, report and transfer tools from AddFileTools, and lists UI automation tools
 * only when automation is enabled. ExecuteToolAsync sends each call through GateToolAsync, which
 * checks the enabled flag, answers the status tool, then applies the AppVault lock and license
 * checks. After those it hands the call to CallWithTimeoutAsync and DispatchToolAsync, and falls
 * back to RouteToolAsync for automation tools. Every outcome, failures included, is a JObject that
 * TagSingleArrayProperty may annotate before it is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using DalmeLio.Core.Base;
using DalmeLio.Core.Localization;
using DalmeLio.Core.Security;
using DalmeLio.Core.Services;
using DalmeLio.Models.License;
using Mcp.Bridge;
using Newtonsoft.Json.Linq;

internal static partial class McpTools {
    /// <summary>
    /// Returns a new array on each call, and every tool name and text comes from
    /// StringTable.Lookup. A listed tool can only be called if DispatchToolAsync or RouteToolAsync
    /// has a branch for its name. The write gate in CallWithTimeoutAsync covers only the names in
    /// its own array. This listing enforces neither rule.
    /// </summary>
    public static JArray BuildToolList() {
        JArray tools = new JArray();
        // The status tool comes first. GateToolAsync answers it through BuildStatus before the
        // lock and license checks, so it stays callable when other calls are refused. Its null
        // required list becomes an empty array inside Tool.
        tools.Add(Tool(StringTable.Lookup(-1905547441), StringTable.Lookup(-1905563601), Props(), null));
        // File-side tools are listed whatever the automation setting is.
        AddFileTools(tools);
        // GateToolAsync and GuardedCallAsync repeat this check before routing a name to
        // RouteToolAsync, so an unlisted automation tool is refused even when called by name.
        if (!McpEnvironment.IsAutomationEnabled()) {
            // Returning here keeps every automation entry below out of the list.
            return tools;
        }
        // Routed to UiAutomationTools.GetWindowStateAsync. Its single property is read as a
        // boolean with true passed as the default, the only such default in this class.
        tools.Add(Tool(StringTable.Lookup(-1905552099), StringTable.Lookup(-1905563270),
            Props(Prop(StringTable.Lookup(-1905553258), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905563020))), new string[0]));
        // Routed to ListElementsAsync, which gets the first property as a string and the second as
        // a boolean with default false. Nothing is required.
        tools.Add(Tool(StringTable.Lookup(-1905551723), StringTable.Lookup(-1905563101),
            Props(Prop(StringTable.Lookup(-1905553239), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905564575)),
                Prop(StringTable.Lookup(-1905553227), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905564633))), new string[0]));
        // Routed to ClickAsync with its one property, which is declared required.
        tools.Add(Tool(StringTable.Lookup(-1905551773), StringTable.Lookup(-1905564186),
            Props(Prop(StringTable.Lookup(-1905553335), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905564020))),
            new[] { StringTable.Lookup(-1905553335) }));
        // Routed to GetPropertyAsync. Only the second property is required, and the first is
        // passed along as read even when absent.
        tools.Add(Tool(StringTable.Lookup(-1905551840), StringTable.Lookup(-1905564088),
            Props(Prop(StringTable.Lookup(-1905542068), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905564097)),
                Prop(StringTable.Lookup(-1905525706), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905563761))),
            new[] { StringTable.Lookup(-1905525706) }));
        // Routed to SetPropertyAsync. The third property is passed as its raw JToken rather than a
        // converted string, so any JSON value reaches the handler in its original shape.
        tools.Add(Tool(StringTable.Lookup(-1905551819), StringTable.Lookup(-1905563742),
            Props(Prop(StringTable.Lookup(-1905542068), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905565558)),
                Prop(StringTable.Lookup(-1905525706), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905563761)),
                Prop(StringTable.Lookup(-1905553321), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905565623))),
            new[] { StringTable.Lookup(-1905525706), StringTable.Lookup(-1905553321) }));
        // Routed to RunCommandAsync. Like SetPropertyAsync, its last argument is the raw token,
        // and only the second property is required.
        tools.Add(Tool(StringTable.Lookup(-1905551397), StringTable.Lookup(-1905565574),
            Props(Prop(StringTable.Lookup(-1905542068), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905565558)),
                Prop(StringTable.Lookup(-1905527598), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905565393)),
                Prop(StringTable.Lookup(-1905553309), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905564959))),
            new[] { StringTable.Lookup(-1905527598) }));
        // Routed to CallMethodAsync with two strings, the raw token of the third property, and an
        // integer with default 0.
        tools.Add(Tool(StringTable.Lookup(-1905552079), StringTable.Lookup(-1905565053),
            Props(Prop(StringTable.Lookup(-1905542068), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905564798)),
                Prop(StringTable.Lookup(-1905525706), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905564757)),
                Prop(StringTable.Lookup(-1905553293), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905564858)),
                Prop(StringTable.Lookup(-1905553408), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905564927))),
            new[] { StringTable.Lookup(-1905525706), StringTable.Lookup(-1905553293) }));
        // Routed to TypeTextAsync with two required strings and a boolean with default false.
        tools.Add(Tool(StringTable.Lookup(-1905551437), StringTable.Lookup(-1905564903),
            Props(Prop(StringTable.Lookup(-1905553335), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905558528)),
                Prop(StringTable.Lookup(-1905538406), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905558470)),
                Prop(StringTable.Lookup(-1905553385), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905558066))),
            new[] { StringTable.Lookup(-1905553335), StringTable.Lookup(-1905538406) }));
        // Routed to PressKeyAsync. Its integer property has 1 as its default, not 0, when the
        // caller leaves it out.
        tools.Add(Tool(StringTable.Lookup(-1905551515), StringTable.Lookup(-1905558144),
            Props(Prop(StringTable.Lookup(-1905553374), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905557636)),
                Prop(StringTable.Lookup(-1905553361), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905559360))), new string[0]));
        // Routed to NoteService.SaveNoteContent. This call goes through RouteToolAsync, not
        // CallWithTimeoutAsync, so the write array does not cover it and its branch checks
        // WriteEnabled itself.
        tools.Add(Tool(StringTable.Lookup(-1905551375), StringTable.Lookup(-1905559095),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905558808)),
                Prop(StringTable.Lookup(-1905538406), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905558871))),
            new[] { StringTable.Lookup(-1905548829), StringTable.Lookup(-1905538406) }));
        // Routed to ListKeyGesturesAsync with one optional string.
        tools.Add(Tool(StringTable.Lookup(-1905551542), StringTable.Lookup(-1905558970),
            Props(Prop(StringTable.Lookup(-1905542068), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905558672))), new string[0]));
        // Routed to WaitForIdleAsync with an integer whose default is 0.
        tools.Add(Tool(StringTable.Lookup(-1905551576), StringTable.Lookup(-1905560353),
            Props(Prop(StringTable.Lookup(-1905553349), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905560477))), new string[0]));
        // Routed to VisualAncestorsHelper.GetElementTreeAsync with a string, two booleans with
        // default false, and an integer with default 0.
        tools.Add(Tool(StringTable.Lookup(-1905551675), StringTable.Lookup(-1905560555),
            Props(Prop(StringTable.Lookup(-1905553239), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905559644)),
                Prop(StringTable.Lookup(-1905553227), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905559692)),
                Prop(StringTable.Lookup(-1905552953), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905559764)),
                Prop(StringTable.Lookup(-1905552936), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905561380))), new string[0]));
        // Routed to GetTextsAsync with the same two arguments, read the same way, as the element
        // listing above.
        tools.Add(Tool(StringTable.Lookup(-1905551481), StringTable.Lookup(-1905561466),
            Props(Prop(StringTable.Lookup(-1905553239), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905561268)),
                Prop(StringTable.Lookup(-1905553227), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905561339))), new string[0]));
        // Routed to ListItemsAsync with two strings, two integers with default 0 and a trailing
        // string. Only the second string is required.
        tools.Add(Tool(StringTable.Lookup(-1905551655), StringTable.Lookup(-1905561293),
            Props(Prop(StringTable.Lookup(-1905542068), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905565558)),
                Prop(StringTable.Lookup(-1905525706), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905560621)),
                Prop(StringTable.Lookup(-1905544474), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905560688)),
                Prop(StringTable.Lookup(-1905551918), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905560655)),
                Prop(StringTable.Lookup(-1905552919), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905560750))),
            new[] { StringTable.Lookup(-1905525706) }));
        // Routed to SelectListItemAsync. Its third property is handled differently from the
        // others: the handler receives -1 when the key is absent and the integer value when it is
        // present.
        tools.Add(Tool(StringTable.Lookup(-1905551459), StringTable.Lookup(-1905560810),
            Props(Prop(StringTable.Lookup(-1905553239), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905564575)),
                Prop(StringTable.Lookup(-1905552908), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905570081)),
                Prop(StringTable.Lookup(-1905535911), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905570151)),
                Prop(StringTable.Lookup(-1905553013), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905570213)),
                Prop(StringTable.Lookup(-1905553023), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905569942))), new string[0]));
        // Routed to FindElementsAsync, with the second property required.
        tools.Add(Tool(StringTable.Lookup(-1905551697), StringTable.Lookup(-1905571816),
            Props(Prop(StringTable.Lookup(-1905553239), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905564575)),
                Prop(StringTable.Lookup(-1905538406), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905571204))),
            new[] { StringTable.Lookup(-1905538406) }));
        // Routed to WaitForTextAsync with two strings, a boolean, an integer with default 0, and
        // another boolean.
        tools.Add(Tool(StringTable.Lookup(-1905553206), StringTable.Lookup(-1905571280),
            Props(Prop(StringTable.Lookup(-1905553239), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905564575)),
                Prop(StringTable.Lookup(-1905538406), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905572468)),
                Prop(StringTable.Lookup(-1905552964), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905572424)),
                Prop(StringTable.Lookup(-1905553013), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905572510)),
                Prop(StringTable.Lookup(-1905553074), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905571866))),
            new[] { StringTable.Lookup(-1905538406) }));
        // Routed to FindListItemsAsync with three strings, the second of them required.
        tools.Add(Tool(StringTable.Lookup(-1905551743), StringTable.Lookup(-1905572026),
            Props(Prop(StringTable.Lookup(-1905542068), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905564798)),
                Prop(StringTable.Lookup(-1905525706), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905573514)),
                Prop(StringTable.Lookup(-1905553055), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905573588))),
            new[] { StringTable.Lookup(-1905525706) }));
        // Routed to ScreenshotTabAsync. The first property is required and the second is optional.
        tools.Add(Tool(StringTable.Lookup(-1905551418), StringTable.Lookup(-1905573138),
            Props(Prop(StringTable.Lookup(-1905553004), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905566475)),
                Prop(StringTable.Lookup(-1905553335), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905566543))),
            new[] { StringTable.Lookup(-1905553004) }));
        // Routed to ReplaceTextAsync with four strings, the first two required.
        tools.Add(Tool(StringTable.Lookup(-1905551635), StringTable.Lookup(-1905566607),
            Props(Prop(StringTable.Lookup(-1905554164), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905566161)),
                Prop(StringTable.Lookup(-1905554151), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905565740)),
                Prop(StringTable.Lookup(-1905552994), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905565701)),
                Prop(StringTable.Lookup(-1905552978), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905565764))),
            new[] { StringTable.Lookup(-1905554164), StringTable.Lookup(-1905554151) }));
        // Routed to SetWindowStateAsync. The first property becomes a nullable boolean so that an
        // absent key and false reach the handler as different values.
        tools.Add(Tool(StringTable.Lookup(-1905553182), StringTable.Lookup(-1905565825),
            Props(Prop(StringTable.Lookup(-1905553044), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905567463)),
                Prop(StringTable.Lookup(-1905553029), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905567039))), new string[0]));
        // Routed to ScreenshotWindowAsync. It takes no properties, and an empty Props call yields
        // an empty object.
        tools.Add(Tool(StringTable.Lookup(-1905551494), StringTable.Lookup(-1905566994), Props(), new string[0]));
        // Routed to GetTopDialogAsync with one boolean whose default is false.
        tools.Add(Tool(StringTable.Lookup(-1905553158), StringTable.Lookup(-1905566934),
            Props(Prop(StringTable.Lookup(-1905553145), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905568001))), new string[0]));
        // Routed to SetWindowVisibleAsync, which receives null when its only property is absent.
        tools.Add(Tool(StringTable.Lookup(-1905551799), StringTable.Lookup(-1905568070),
            Props(Prop(StringTable.Lookup(-1905553131), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905569742))), new string[0]));
        // Routed to the SyncService.RunAsync overload that takes a string and a boolean.
        tools.Add(Tool(StringTable.Lookup(-1905551557), StringTable.Lookup(-1905569306),
            Props(Prop(StringTable.Lookup(-1905553112), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905568927)),
                Prop(StringTable.Lookup(-1905553097), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905578877))), new string[0]));
        // Routed to the SyncService.RunAsync overload that takes two integers. The first is
        // required and the second has 50 as its default.
        tools.Add(Tool(StringTable.Lookup(-1905551754), StringTable.Lookup(-1905578636),
            Props(Prop(StringTable.Lookup(-1905552702), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905578017)),
                Prop(StringTable.Lookup(-1905552688), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905578097))),
            new[] { StringTable.Lookup(-1905552702) }));
        // Routed to GetFocusAsync, with no properties.
        tools.Add(Tool(StringTable.Lookup(-1905551859), StringTable.Lookup(-1905578052), Props(), new string[0]));
        // Routed to GetMainMenuAsync with one boolean. This is the last automation entry.
        tools.Add(Tool(StringTable.Lookup(-1905551597), StringTable.Lookup(-1905579909),
            Props(Prop(StringTable.Lookup(-1905552674), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905579761))), new string[0]));
        // Reached only with automation enabled. The list then holds the status tool, the file
        // tools and the automation tools, in that order.
        return tools;
    }

    /// <summary>
    /// Appends the tools that DispatchToolAsync serves. Clients see them in the order they are
    /// added here.
    /// </summary>
    private static void AddFileTools(JArray tools) {
        // Served by FileToolHandlers.BuildAccountsReport with one boolean. Its null required list
        // becomes an empty array in Tool.
        tools.Add(Tool(StringTable.Lookup(-1905551261), StringTable.Lookup(-1905579306),
            Props(Prop(StringTable.Lookup(-1905552321), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905579072))), null));
        // Served by ListFolderPageAsync. The first key is required, the second string is optional,
        // and the two integers have default 0, read in the order listed here.
        tools.Add(Tool(StringTable.Lookup(-1905551305), StringTable.Lookup(-1905580556),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580793)),
                Prop(StringTable.Lookup(-1905525955), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580170)),
                Prop(StringTable.Lookup(-1905544474), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905580233)),
                Prop(StringTable.Lookup(-1905551918), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905581860))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by GetFileInfoAsync. Its required key is the one shared by most tools in this
        // method.
        tools.Add(Tool(StringTable.Lookup(-1905550906), StringTable.Lookup(-1905581939),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580793))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by SearchFilesAsync. This is one of the two names that GetToolTimeout gives five
        // minutes instead of sixty seconds.
        tools.Add(Tool(StringTable.Lookup(-1905550932), StringTable.Lookup(-1905581980),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905581817)),
                Prop(StringTable.Lookup(-1905547424), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905581298)),
                Prop(StringTable.Lookup(-1905525955), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905574703)),
                Prop(StringTable.Lookup(-1905551906), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905574783)),
                Prop(StringTable.Lookup(-1905551918), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905574790))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by GetFolderSizeAsync, the other tool with the five-minute limit.
        tools.Add(Tool(StringTable.Lookup(-1905550887), StringTable.Lookup(-1905574859),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580793)),
                Prop(StringTable.Lookup(-1905551906), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905574211))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by ReadFileContentAsync, with an integer and a boolean after the required key.
        tools.Add(Tool(StringTable.Lookup(-1905551074), StringTable.Lookup(-1905574280),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580793)),
                Prop(StringTable.Lookup(-1905551889), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905575752)),
                Prop(StringTable.Lookup(-1905551876), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905575828))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by GetQuotaAsync.
        tools.Add(Tool(StringTable.Lookup(-1905550664), StringTable.Lookup(-1905575892),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905575543))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by TransferRegistry.GetTransferStatus, with nothing required. Its first key is
        // the one the cancel tool below requires.
        tools.Add(Tool(StringTable.Lookup(-1905550646), StringTable.Lookup(-1905575002),
            Props(Prop(StringTable.Lookup(-1905551989), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905576651)),
                Prop(StringTable.Lookup(-1905551974), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905576226))), new string[0]));
        // Served by FileOperations.GetItemAsync. It is not in the write array.
        tools.Add(Tool(StringTable.Lookup(-1905551022), StringTable.Lookup(-1905576301),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580793)),
                Prop(StringTable.Lookup(-1905545495), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905575943))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by AppFileOpener.ListOpenersAsync.
        tools.Add(Tool(StringTable.Lookup(-1905550872), StringTable.Lookup(-1905576126),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580793))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by OpenPathAsync with the required key, a second string and a boolean.
        tools.Add(Tool(StringTable.Lookup(-1905552206), StringTable.Lookup(-1905577957),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580793)),
                Prop(StringTable.Lookup(-1905535921), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905577071)),
                Prop(StringTable.Lookup(-1905545495), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905577138))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by ListTabsAsync, which is called without reading any argument.
        tools.Add(Tool(StringTable.Lookup(-1905550853), StringTable.Lookup(-1905577197), Props(), null));
        // Served by ActivateTabAsync. The close-tab tool further down is write-gated; this one is
        // not.
        tools.Add(Tool(StringTable.Lookup(-1905550785), StringTable.Lookup(-1905587084),
            Props(Prop(StringTable.Lookup(-1905535433), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905586704))), new string[0]));
        // Served by AsyncQueries.GetAccountFilesAsync with one integer whose default is 0.
        tools.Add(Tool(StringTable.Lookup(-1905550624), StringTable.Lookup(-1905586828),
            Props(Prop(StringTable.Lookup(-1905551918), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905586567))), new string[0]));
        // Served by GetRecentItemsAsync with the same single integer.
        tools.Add(Tool(StringTable.Lookup(-1905551039), StringTable.Lookup(-1905586658),
            Props(Prop(StringTable.Lookup(-1905551918), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905586244))), new string[0]));
        // Served by NoteService.ListNotes with a string, a boolean and two integers, none of them
        // required.
        tools.Add(Tool(StringTable.Lookup(-1905550831), StringTable.Lookup(-1905586325),
            Props(Prop(StringTable.Lookup(-1905542222), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905588131)),
                Prop(StringTable.Lookup(-1905554208), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905588098)),
                Prop(StringTable.Lookup(-1905551918), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905588183)),
                Prop(StringTable.Lookup(-1905544474), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905587756))), new string[0]));
        // Served by ReadNote. Its first key is the one that the note tools below require.
        tools.Add(Tool(StringTable.Lookup(-1905551052), StringTable.Lookup(-1905587811),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905587493)),
                Prop(StringTable.Lookup(-1905554279), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905587583)),
                Prop(StringTable.Lookup(-1905551889), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905587663))),
            new[] { StringTable.Lookup(-1905548829) }));
        // Served by SearchNotes with a required string and an integer.
        tools.Add(Tool(StringTable.Lookup(-1905552378), StringTable.Lookup(-1905587356),
            Props(Prop(StringTable.Lookup(-1905553676), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905589011)),
                Prop(StringTable.Lookup(-1905551918), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905589097))),
            new[] { StringTable.Lookup(-1905553676) }));
        // Served by ReportJsonBuilder.BuildBackupReportAsync, with nothing required.
        tools.Add(Tool(StringTable.Lookup(-1905550478), StringTable.Lookup(-1905589176),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905588890))), new string[0]));
        // Served by BuildScheduledReportAsync; same shape as the entry above.
        tools.Add(Tool(StringTable.Lookup(-1905550566), StringTable.Lookup(-1905588956),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905588556))), new string[0]));
        // Served by BuildActivityReportAsync with four strings and then two integers, all
        // optional.
        tools.Add(Tool(StringTable.Lookup(-1905551242), StringTable.Lookup(-1905588615),
            Props(Prop(StringTable.Lookup(-1905547411), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905588446)),
                Prop(StringTable.Lookup(-1905549118), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905590040)),
                Prop(StringTable.Lookup(-1905547400), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905590128)),
                Prop(StringTable.Lookup(-1905551955), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905590207)),
                Prop(StringTable.Lookup(-1905551944), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905590269)),
                Prop(StringTable.Lookup(-1905551918), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905590221))), new string[0]));
        // Served by FileOperations.QueueTransfersAsync with false as its last argument. The schema
        // marks both the single key and the list key optional, but ReadPaths accepts exactly one
        // of them and throws otherwise. The list property is built with a fourth Prop argument,
        // which gives it an items sub-schema.
        tools.Add(Tool(StringTable.Lookup(-1905550966), StringTable.Lookup(-1905589780),
            Props(Prop(StringTable.Lookup(-1905547411), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905589581)),
                Prop(StringTable.Lookup(-1905582917), StringTable.Lookup(-1905583031), StringTable.Lookup(-1905583019), StringTable.Lookup(-1905564590)),
                Prop(StringTable.Lookup(-1905546730), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905582648))),
            new[] { StringTable.Lookup(-1905546730) }));
        // Same schema shape as the entry above, but QueueTransfersAsync receives true as its third
        // argument.
        tools.Add(Tool(StringTable.Lookup(-1905550947), StringTable.Lookup(-1905582129),
            Props(Prop(StringTable.Lookup(-1905547411), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905583880)),
                Prop(StringTable.Lookup(-1905582917), StringTable.Lookup(-1905583031), StringTable.Lookup(-1905583488), StringTable.Lookup(-1905564590)),
                Prop(StringTable.Lookup(-1905546730), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905582648))),
            new[] { StringTable.Lookup(-1905546730) }));
        // Served by ValidateAndTransferAsync with true. Both keys are required.
        tools.Add(Tool(StringTable.Lookup(-1905551001), StringTable.Lookup(-1905583497),
            Props(Prop(StringTable.Lookup(-1905547411), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905583175)),
                Prop(StringTable.Lookup(-1905546730), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905583256))),
            new[] { StringTable.Lookup(-1905547411), StringTable.Lookup(-1905546730) }));
        // Served by ValidateAndTransferAsync with false; otherwise the same as the entry above.
        tools.Add(Tool(StringTable.Lookup(-1905551328), StringTable.Lookup(-1905584780),
            Props(Prop(StringTable.Lookup(-1905547411), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905584558)),
                Prop(StringTable.Lookup(-1905546730), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905586096))),
            new[] { StringTable.Lookup(-1905547411), StringTable.Lookup(-1905546730) }));
        // Served by CreateFoldersAsync and write-gated.
        tools.Add(Tool(StringTable.Lookup(-1905550749), StringTable.Lookup(-1905586162),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905586137)),
                Prop(StringTable.Lookup(-1905552127), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905585612))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by RenameItemAsync. Both strings are required and the call is write-gated.
        tools.Add(Tool(StringTable.Lookup(-1905551091), StringTable.Lookup(-1905585262),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580793)),
                Prop(StringTable.Lookup(-1905552113), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905585308))),
            new[] { StringTable.Lookup(-1905541871), StringTable.Lookup(-1905552113) }));
        // Served by CopyItemAsync and write-gated. The first two keys are required.
        tools.Add(Tool(StringTable.Lookup(-1905550355), StringTable.Lookup(-1905585404),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905594975)),
                Prop(StringTable.Lookup(-1905553981), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905594556)),
                Prop(StringTable.Lookup(-1905552015), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905594516))),
            new[] { StringTable.Lookup(-1905541871), StringTable.Lookup(-1905553981) }));
        // Served by ResolveItemAsync. It takes only the shared key but is in the write array, so
        // it is refused while writes are off.
        tools.Add(Tool(StringTable.Lookup(-1905550984), StringTable.Lookup(-1905594592),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580793))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by TransferRegistry.CancelTransfer and write-gated, unlike the status tool that
        // reads the same key.
        tools.Add(Tool(StringTable.Lookup(-1905550462), StringTable.Lookup(-1905595958),
            Props(Prop(StringTable.Lookup(-1905551989), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905595921))),
            new[] { StringTable.Lookup(-1905551989) }));
        // Served by AppFileOpener.ShowItemAsync. It is write-gated and requires nothing.
        tools.Add(Tool(StringTable.Lookup(-1905550380), StringTable.Lookup(-1905595995),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905595825)),
                Prop(StringTable.Lookup(-1905541995), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905597346))), new string[0]));
        // Served by CloseTabAsync and write-gated.
        tools.Add(Tool(StringTable.Lookup(-1905550686), StringTable.Lookup(-1905597421),
            Props(Prop(StringTable.Lookup(-1905535433), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905597006))), new string[0]));
        // Served by AsyncQueries.GetFavoriteEntryAsync and write-gated.
        tools.Add(Tool(StringTable.Lookup(-1905552273), StringTable.Lookup(-1905597170),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580793))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by GetFileDetailsAsync and write-gated.
        tools.Add(Tool(StringTable.Lookup(-1905550406), StringTable.Lookup(-1905596708),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580793))),
            new[] { StringTable.Lookup(-1905541871) }));
        // Served by NoteService.CreateNote. Its second key is the same one ListNotes reads first
        // and ReplaceInNote treats specially.
        tools.Add(Tool(StringTable.Lookup(-1905552174), StringTable.Lookup(-1905596827),
            Props(Prop(StringTable.Lookup(-1905547424), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905596902)),
                Prop(StringTable.Lookup(-1905542222), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905596877)),
                Prop(StringTable.Lookup(-1905553981), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905596438)),
                Prop(StringTable.Lookup(-1905554279), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905596534))),
            new[] { StringTable.Lookup(-1905547424) }));
        // Served by AppendToNote; both keys are required.
        tools.Add(Tool(StringTable.Lookup(-1905552150), StringTable.Lookup(-1905596589),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905598387)),
                Prop(StringTable.Lookup(-1905538406), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905598374))),
            new[] { StringTable.Lookup(-1905548829), StringTable.Lookup(-1905538406) }));
        // Served by GetNoteContent. It is in the write array.
        tools.Add(Tool(StringTable.Lookup(-1905550810), StringTable.Lookup(-1905598348),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905598387)),
                Prop(StringTable.Lookup(-1905553981), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905598111)),
                Prop(StringTable.Lookup(-1905554279), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905598090))),
            new[] { StringTable.Lookup(-1905548829), StringTable.Lookup(-1905553981) }));
        // Served by ReplaceInNote. Only the first key is required, and the dispatch tells an
        // absent third key apart from a present one.
        tools.Add(Tool(StringTable.Lookup(-1905552254), StringTable.Lookup(-1905598170),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905598387)),
                Prop(StringTable.Lookup(-1905547424), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905597813)),
                Prop(StringTable.Lookup(-1905542222), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905597767))),
            new[] { StringTable.Lookup(-1905548829) }));
        // Served by ToggleNoteStar and write-gated.
        tools.Add(Tool(StringTable.Lookup(-1905550602), StringTable.Lookup(-1905597832),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905598387))),
            new[] { StringTable.Lookup(-1905548829) }));
        // Served by DeleteNote and write-gated.
        tools.Add(Tool(StringTable.Lookup(-1905552230), StringTable.Lookup(-1905597497),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905598387))),
            new[] { StringTable.Lookup(-1905548829) }));
        // Served by OpenNote with a boolean after the required key.
        tools.Add(Tool(StringTable.Lookup(-1905550708), StringTable.Lookup(-1905591059),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905598387)),
                Prop(StringTable.Lookup(-1905545495), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905591227))),
            new[] { StringTable.Lookup(-1905548829) }));
        // Served by AttachFile; the first two keys are required.
        tools.Add(Tool(StringTable.Lookup(-1905552351), StringTable.Lookup(-1905591186),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905598387)),
                Prop(StringTable.Lookup(-1905525706), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905590946)),
                Prop(StringTable.Lookup(-1905552029), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905590587))),
            new[] { StringTable.Lookup(-1905548829), StringTable.Lookup(-1905525706) }));
        // Served by ExportNote, with a boolean after the two required strings.
        tools.Add(Tool(StringTable.Lookup(-1905550506), StringTable.Lookup(-1905590544),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905598387)),
                Prop(StringTable.Lookup(-1905525706), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905590736)),
                Prop(StringTable.Lookup(-1905552015), StringTable.Lookup(-1905563034), StringTable.Lookup(-1905590277))),
            new[] { StringTable.Lookup(-1905548829), StringTable.Lookup(-1905525706) }));
        // Served by ReportJsonBuilder.BuildBackupItemsAsync. Unlike the report tools above, it is
        // in the write array.
        tools.Add(Tool(StringTable.Lookup(-1905550728), StringTable.Lookup(-1905590360),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905592196))),
            new[] { StringTable.Lookup(-1905548829) }));
        // Served by BuildBackupLookupAsync, also write-gated.
        tools.Add(Tool(StringTable.Lookup(-1905550534), StringTable.Lookup(-1905592290),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905591823))),
            new[] { StringTable.Lookup(-1905548829) }));
        // Served by BuildScheduledItemsAsync, also write-gated.
        tools.Add(Tool(StringTable.Lookup(-1905552310), StringTable.Lookup(-1905591809),
            Props(Prop(StringTable.Lookup(-1905548829), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905591875))),
            new[] { StringTable.Lookup(-1905548829) }));
        // Served by ArchiveTransferHelper.CompressAsync. Its first property uses the same type
        // string as the transfer list key but has no items sub-schema, and the dispatch passes it
        // as the raw token.
        tools.Add(Tool(StringTable.Lookup(-1905551347), StringTable.Lookup(-1905591961),
            Props(Prop(StringTable.Lookup(-1905552060), StringTable.Lookup(-1905583031), StringTable.Lookup(-1905591411)),
                Prop(StringTable.Lookup(-1905546730), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905592909)),
                Prop(StringTable.Lookup(-1905547424), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905592512)),
                Prop(StringTable.Lookup(-1905552041), StringTable.Lookup(-1905564813), StringTable.Lookup(-1905592568))),
            new[] { StringTable.Lookup(-1905552060), StringTable.Lookup(-1905546730) }));
        // Served by ExtractAsync with three strings, the first two required.
        tools.Add(Tool(StringTable.Lookup(-1905550586), StringTable.Lookup(-1905592528),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905594329)),
                Prop(StringTable.Lookup(-1905546730), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905593811)),
                Prop(StringTable.Lookup(-1905546358), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905603532))),
            new[] { StringTable.Lookup(-1905541871), StringTable.Lookup(-1905546730) }));
        // Served by DownloadFromUrlAsync. No other tool uses its first key.
        tools.Add(Tool(StringTable.Lookup(-1905550434), StringTable.Lookup(-1905603095),
            Props(Prop(StringTable.Lookup(-1905547698), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905602870)),
                Prop(StringTable.Lookup(-1905546730), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905602842)),
                Prop(StringTable.Lookup(-1905547424), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905604369))),
            new[] { StringTable.Lookup(-1905547698), StringTable.Lookup(-1905546730) }));
        // Served by CreateShareLinkAsync. It is the last file tool and is write-gated.
        tools.Add(Tool(StringTable.Lookup(-1905550774), StringTable.Lookup(-1905604433),
            Props(Prop(StringTable.Lookup(-1905541871), StringTable.Lookup(-1905564590), StringTable.Lookup(-1905580793))),
            new[] { StringTable.Lookup(-1905541871) }));
    }

    /// <summary>
    /// Runs a DispatchToolAsync call under the write gate and a time limit, and turns every
    /// exception into a failure object. A null result means no file tool matched the name. It is
    /// passed up unchanged so that GateToolAsync can try automation routing.
    /// </summary>
    private static async Task<JObject> CallWithTimeoutAsync(string toolName, JToken args) {
        // Names refused while writes are disabled: the tools served by the transfer, folder,
        // rename, copy, resolve, cancel, share-link, tab-close, show-item, favorite, details,
        // note, export, backup-item, scheduled-item, compress, extract and download handlers. Any
        // file tool not in this array runs even when writes are off.
        string[] writeTools = {
            StringTable.Lookup(-1905550966), StringTable.Lookup(-1905550947), StringTable.Lookup(-1905551001), StringTable.Lookup(-1905551328),
            StringTable.Lookup(-1905550749), StringTable.Lookup(-1905551091), StringTable.Lookup(-1905550355), StringTable.Lookup(-1905550984),
            StringTable.Lookup(-1905550462), StringTable.Lookup(-1905550774), StringTable.Lookup(-1905550380), StringTable.Lookup(-1905550686),
            StringTable.Lookup(-1905552273), StringTable.Lookup(-1905550406), StringTable.Lookup(-1905552174), StringTable.Lookup(-1905552150),
            StringTable.Lookup(-1905550810), StringTable.Lookup(-1905552254), StringTable.Lookup(-1905550602), StringTable.Lookup(-1905552230),
            StringTable.Lookup(-1905552351), StringTable.Lookup(-1905550506), StringTable.Lookup(-1905550708), StringTable.Lookup(-1905550728),
            StringTable.Lookup(-1905550534), StringTable.Lookup(-1905552310), StringTable.Lookup(-1905551347), StringTable.Lookup(-1905550586),
            StringTable.Lookup(-1905550434)
        };
        // The check runs before dispatch, so a refused tool never starts. Contains scans all 29
        // names on every call.
        if (writeTools.Contains(toolName) && !McpEnvironment.WriteEnabled) {
            // This is the same code and message pair that RouteToolAsync uses for its own write
            // check.
            return Fail(StringTable.Lookup(-1905562354), StringTable.Lookup(-1905562331));
        }
        try {
            // DispatchToolAsync is async, so a handler exception is stored in this task and
            // rethrown at an await below, inside the try.
            Task<JObject> call = DispatchToolAsync(toolName, args);
            // The limit is chosen per name, as GetToolTimeout shows.
            TimeSpan timeout = GetToolTimeout(toolName);
            // WhenAny completes with whichever task finishes first. On timeout the dispatched task
            // is not cancelled: it keeps running, and its later result or exception is not
            // observed here.
            if (await Task.WhenAny(call, Task.Delay(timeout)) != call) {
                // Example: with the default limit the message is the tool name, a separator, 60
                // and a suffix; for the two long-running tools it carries 300.
                return Fail(StringTable.Lookup(-1905562033), toolName + StringTable.Lookup(-1905562019) + ((int)timeout.TotalSeconds).ToString() + StringTable.Lookup(-1905561997));
            }
            // Awaiting the already finished task gives its result or rethrows its exception into
            // the catch blocks below.
            return await call;
        } catch (CodedException ex) {
            // Handlers report expected failures with CodedException. Its code and message pass
            // through as they are, without logging.
            return Fail(ex.Code, ex.Message);
        } catch (Exception ex) {
            // Other exceptions are classified first. Each of the three branches below logs with
            // the tool name before building its failure.
            ConnectionFailure failure = ConnectionFailureClassifier.Classify(ex);
            // An exception the classifier does not recognize is still reported as a network
            // failure when an IOException with a listed code appears anywhere in its inner chain.
            if (failure.Kind == ConnectionFailureKind.Unknown && IsNetworkIoException(ex)) {
                ErrorLogger.WriteErrorLog(StringTable.Lookup(-1905561723) + toolName, ex);
                // Uses the same code as the non-authentication branch below, with its own message
                // and the trimmed exception message as the detail.
                return Fail(StringTable.Lookup(-1905561707), StringTable.Lookup(-1905561681), ex.Message.Trim());
            }
            // Authentication failures get their own code and message, and every other recognized
            // kind shares the network code. The classifier's message is used when it is not null;
            // otherwise the exception's message is.
            if (failure.Kind != ConnectionFailureKind.Unknown) {
                ErrorLogger.WriteErrorLog(StringTable.Lookup(-1905561723) + toolName, ex);
                return Fail(failure.Kind == ConnectionFailureKind.Authentication ? StringTable.Lookup(-1905561815) : StringTable.Lookup(-1905561707),
                    failure.Kind == ConnectionFailureKind.Authentication ? StringTable.Lookup(-1905563479) : StringTable.Lookup(-1905561793),
                    failure.Message ?? ex.Message);
            }
            // Anything left gets a generic code. For example, an InvalidOperationException yields
            // its type name, a separator, then its message.
            ErrorLogger.WriteErrorLog(StringTable.Lookup(-1905561723) + toolName, ex);
            return Fail(StringTable.Lookup(-1905563630), ex.GetType().Name + StringTable.Lookup(-1905563612) + ex.Message);
        }
    }

    /// <summary>
    /// Walks the exception and its InnerException chain. It returns true at the first IOException
    /// whose HResult has low 16 bits in 51–71 or equal to 1231 or 1232. Exceptions of other types
    /// are skipped and the walk continues past them.
    /// </summary>
    private static bool IsNetworkIoException(Exception exception) {
        for (Exception current = exception; current != null; current = current.InnerException) {
            if (current is IOException) {
                // The mask keeps only the low word. HResult 0x80070040 gives 0x40, which is 64 and
                // inside the range; 0x80070020 gives 32, which matches nothing.
                int code = current.HResult & 0xFFFF;
                if (code >= 51 && code <= 71 || code == 1231 || code == 1232) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns sixty seconds for every tool except the two dispatched to SearchFilesAsync and
    /// GetFolderSizeAsync, which get five minutes. The limit applies only to DispatchToolAsync
    /// calls; tools routed through RouteToolAsync run without one.
    /// </summary>
    private static TimeSpan GetToolTimeout(string toolName) {
        if (toolName != StringTable.Lookup(-1905550932) && toolName != StringTable.Lookup(-1905550887)) {
            return TimeSpan.FromSeconds(60d);
        }
        return TimeSpan.FromMinutes(5d);
    }

    /// <summary>
    /// Maps a file-side tool name to its handler, reading each argument from args by key. Names are
    /// compared one by one in order, and a name with no branch yields null, which callers read as
    /// not a file tool. The schema's required lists are not checked here, so an omitted argument
    /// reaches the handler as whatever McpEnvelope returns for an absent key with the given
    /// default.
    /// </summary>
    private static async Task<JObject> DispatchToolAsync(string toolName, JToken args) {
        if (toolName == StringTable.Lookup(-1905551261)) {
            return await FileToolHandlers.BuildAccountsReport(McpEnvelope.Bool(args, StringTable.Lookup(-1905552321), false));
        }
        if (toolName == StringTable.Lookup(-1905551305)) {
            return await FileToolHandlers.ListFolderPageAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)), McpEnvelope.Str(args, StringTable.Lookup(-1905525955)),
                McpEnvelope.Int(args, StringTable.Lookup(-1905544474), 0), McpEnvelope.Int(args, StringTable.Lookup(-1905551918), 0));
        }
        if (toolName == StringTable.Lookup(-1905550906)) {
            return await FileToolHandlers.GetFileInfoAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)));
        }
        if (toolName == StringTable.Lookup(-1905550932)) {
            return await FileToolHandlers.SearchFilesAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)), McpEnvelope.Str(args, StringTable.Lookup(-1905547424)),
                McpEnvelope.Str(args, StringTable.Lookup(-1905525955)), McpEnvelope.Int(args, StringTable.Lookup(-1905551906), 0), McpEnvelope.Int(args, StringTable.Lookup(-1905551918), 0));
        }
        if (toolName == StringTable.Lookup(-1905550887)) {
            return await FileToolHandlers.GetFolderSizeAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)), McpEnvelope.Int(args, StringTable.Lookup(-1905551906), 0));
        }
        if (toolName == StringTable.Lookup(-1905551074)) {
            return await FileToolHandlers.ReadFileContentAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)), McpEnvelope.Int(args, StringTable.Lookup(-1905551889), 0),
                McpEnvelope.Bool(args, StringTable.Lookup(-1905551876), false));
        }
        if (toolName == StringTable.Lookup(-1905550664)) {
            return await FileToolHandlers.GetQuotaAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)));
        }
        if (toolName == StringTable.Lookup(-1905550774)) {
            return await FileToolHandlers.CreateShareLinkAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)));
        }
        if (toolName == StringTable.Lookup(-1905550646)) {
            return await TransferRegistry.GetTransferStatus(McpEnvelope.Str(args, StringTable.Lookup(-1905551989)), McpEnvelope.Bool(args, StringTable.Lookup(-1905551974), false));
        }
        if (toolName == StringTable.Lookup(-1905550462)) {
            return await TransferRegistry.CancelTransfer(McpEnvelope.Str(args, StringTable.Lookup(-1905551989)));
        }
        if (toolName == StringTable.Lookup(-1905550478)) {
            return await ReportJsonBuilder.BuildBackupReportAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)));
        }
        if (toolName == StringTable.Lookup(-1905550566)) {
            return await ReportJsonBuilder.BuildScheduledReportAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)));
        }
        if (toolName == StringTable.Lookup(-1905551242)) {
            return await ReportJsonBuilder.BuildActivityReportAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905547411)), McpEnvelope.Str(args, StringTable.Lookup(-1905549118)),
                McpEnvelope.Str(args, StringTable.Lookup(-1905547400)), McpEnvelope.Str(args, StringTable.Lookup(-1905551955)),
                McpEnvelope.Int(args, StringTable.Lookup(-1905551944), 0), McpEnvelope.Int(args, StringTable.Lookup(-1905551918), 0));
        }
        if (toolName == StringTable.Lookup(-1905550728)) {
            return await ReportJsonBuilder.BuildBackupItemsAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)));
        }
        if (toolName == StringTable.Lookup(-1905550534)) {
            return await ReportJsonBuilder.BuildBackupLookupAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)));
        }
        if (toolName == StringTable.Lookup(-1905552310)) {
            return await ReportJsonBuilder.BuildScheduledItemsAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)));
        }
        if (toolName == StringTable.Lookup(-1905551347)) {
            // The first argument is the raw token, so the handler receives whatever JSON value was
            // sent under that key, array or not.
            return await ArchiveTransferHelper.CompressAsync(args?[StringTable.Lookup(-1905552060)], McpEnvelope.Str(args, StringTable.Lookup(-1905546730)),
                McpEnvelope.Str(args, StringTable.Lookup(-1905547424)), McpEnvelope.Int(args, StringTable.Lookup(-1905552041), 0));
        }
        if (toolName == StringTable.Lookup(-1905550586)) {
            return await ArchiveTransferHelper.ExtractAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)), McpEnvelope.Str(args, StringTable.Lookup(-1905546730)),
                McpEnvelope.Str(args, StringTable.Lookup(-1905546358)));
        }
        if (toolName == StringTable.Lookup(-1905550434)) {
            return await ArchiveTransferHelper.DownloadFromUrlAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905547698)), McpEnvelope.Str(args, StringTable.Lookup(-1905546730)),
                McpEnvelope.Str(args, StringTable.Lookup(-1905547424)));
        }
        if (toolName == StringTable.Lookup(-1905550624)) {
            return await AsyncQueries.GetAccountFilesAsync(McpEnvelope.Int(args, StringTable.Lookup(-1905551918), 0));
        }
        if (toolName == StringTable.Lookup(-1905552273)) {
            return await AsyncQueries.GetFavoriteEntryAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)));
        }
        if (toolName == StringTable.Lookup(-1905550406)) {
            return await AsyncQueries.GetFileDetailsAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)));
        }
        if (toolName == StringTable.Lookup(-1905551039)) {
            return await AsyncQueries.GetRecentItemsAsync(McpEnvelope.Int(args, StringTable.Lookup(-1905551918), 0));
        }
        if (toolName == StringTable.Lookup(-1905550831)) {
            return await NoteService.ListNotes(McpEnvelope.Str(args, StringTable.Lookup(-1905542222)), McpEnvelope.Bool(args, StringTable.Lookup(-1905554208), false),
                McpEnvelope.Int(args, StringTable.Lookup(-1905551918), 0), McpEnvelope.Int(args, StringTable.Lookup(-1905544474), 0));
        }
        if (toolName == StringTable.Lookup(-1905551052)) {
            return await NoteService.ReadNote(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)), McpEnvelope.Str(args, StringTable.Lookup(-1905554279)),
                McpEnvelope.Int(args, StringTable.Lookup(-1905551889), 0));
        }
        if (toolName == StringTable.Lookup(-1905552378)) {
            return await NoteService.SearchNotes(McpEnvelope.Str(args, StringTable.Lookup(-1905553676)), McpEnvelope.Int(args, StringTable.Lookup(-1905551918), 0));
        }
        if (toolName == StringTable.Lookup(-1905552174)) {
            return await NoteService.CreateNote(McpEnvelope.Str(args, StringTable.Lookup(-1905547424)), McpEnvelope.Str(args, StringTable.Lookup(-1905542222)),
                McpEnvelope.Str(args, StringTable.Lookup(-1905553981)), McpEnvelope.Str(args, StringTable.Lookup(-1905554279)));
        }
        if (toolName == StringTable.Lookup(-1905552150)) {
            return await NoteService.AppendToNote(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)), McpEnvelope.Str(args, StringTable.Lookup(-1905538406)));
        }
        if (toolName == StringTable.Lookup(-1905550810)) {
            return await NoteService.GetNoteContent(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)), McpEnvelope.Str(args, StringTable.Lookup(-1905553981)),
                McpEnvelope.Str(args, StringTable.Lookup(-1905554279)));
        }
        if (toolName == StringTable.Lookup(-1905552254)) {
            string noteId = McpEnvelope.Str(args, StringTable.Lookup(-1905548829));
            string noteName = McpEnvelope.Str(args, StringTable.Lookup(-1905547424));
            // Separates an absent key, which passes null, from a present one. In Newtonsoft a key
            // holding JSON null is still a non-null token, so it counts as present. If Str returns
            // null for it, the handler receives string.Empty.
            string replacement = args != null && args[StringTable.Lookup(-1905542222)] != null
                ? McpEnvelope.Str(args, StringTable.Lookup(-1905542222)) ?? string.Empty
                : null;
            return await NoteService.ReplaceInNote(noteId, noteName, replacement);
        }
        if (toolName == StringTable.Lookup(-1905550602)) {
            return await NoteService.ToggleNoteStar(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)));
        }
        if (toolName == StringTable.Lookup(-1905552230)) {
            return await NoteService.DeleteNote(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)));
        }
        if (toolName == StringTable.Lookup(-1905550708)) {
            return await NoteService.OpenNote(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)), McpEnvelope.Bool(args, StringTable.Lookup(-1905545495), false));
        }
        if (toolName == StringTable.Lookup(-1905552351)) {
            return await NoteService.AttachFile(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)), McpEnvelope.Str(args, StringTable.Lookup(-1905525706)),
                McpEnvelope.Str(args, StringTable.Lookup(-1905552029)));
        }
        if (toolName == StringTable.Lookup(-1905550506)) {
            return await NoteService.ExportNote(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)), McpEnvelope.Str(args, StringTable.Lookup(-1905525706)),
                McpEnvelope.Bool(args, StringTable.Lookup(-1905552015), false));
        }
        if (toolName == StringTable.Lookup(-1905550872)) {
            return await AppFileOpener.ListOpenersAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)));
        }
        if (toolName == StringTable.Lookup(-1905552206)) {
            return await AppFileOpener.OpenPathAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)), McpEnvelope.Str(args, StringTable.Lookup(-1905535921)),
                McpEnvelope.Bool(args, StringTable.Lookup(-1905545495), false));
        }
        if (toolName == StringTable.Lookup(-1905550853)) {
            return await AppFileOpener.ListTabsAsync();
        }
        if (toolName == StringTable.Lookup(-1905550785)) {
            return await AppFileOpener.ActivateTabAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905535433)));
        }
        if (toolName == StringTable.Lookup(-1905550686)) {
            return await AppFileOpener.CloseTabAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905535433)));
        }
        if (toolName == StringTable.Lookup(-1905550380)) {
            return await AppFileOpener.ShowItemAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)), McpEnvelope.Bool(args, StringTable.Lookup(-1905541995), false));
        }
        if (toolName == StringTable.Lookup(-1905551022)) {
            return await FileOperations.GetItemAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)), McpEnvelope.Bool(args, StringTable.Lookup(-1905545495), false));
        }
        if (toolName == StringTable.Lookup(-1905550966)) {
            // ReadPaths turns either the single key or the list key into a list. It throws
            // CodedException when both or neither are given, and CallWithTimeoutAsync catches
            // that.
            return await FileOperations.QueueTransfersAsync(ReadPaths(args), McpEnvelope.Str(args, StringTable.Lookup(-1905546730)), false);
        }
        if (toolName == StringTable.Lookup(-1905550947)) {
            return await FileOperations.QueueTransfersAsync(ReadPaths(args), McpEnvelope.Str(args, StringTable.Lookup(-1905546730)), true);
        }
        if (toolName == StringTable.Lookup(-1905551001)) {
            // The two ValidateAndTransferAsync tools differ only in this last boolean: true here
            // and false in the next branch.
            return await FileOperations.ValidateAndTransferAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905547411)), McpEnvelope.Str(args, StringTable.Lookup(-1905546730)), true);
        }
        if (toolName == StringTable.Lookup(-1905551328)) {
            return await FileOperations.ValidateAndTransferAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905547411)), McpEnvelope.Str(args, StringTable.Lookup(-1905546730)), false);
        }
        if (toolName == StringTable.Lookup(-1905550749)) {
            return await FileOperations.CreateFoldersAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)), McpEnvelope.Bool(args, StringTable.Lookup(-1905552127), false));
        }
        if (toolName == StringTable.Lookup(-1905551091)) {
            return await FileOperations.RenameItemAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)), McpEnvelope.Str(args, StringTable.Lookup(-1905552113)));
        }
        if (toolName == StringTable.Lookup(-1905550355)) {
            return await FileOperations.CopyItemAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)), McpEnvelope.Str(args, StringTable.Lookup(-1905553981)),
                McpEnvelope.Bool(args, StringTable.Lookup(-1905552015), false));
        }
        if (toolName == StringTable.Lookup(-1905550984)) {
            return await FileOperations.ResolveItemAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905541871)));
        }
        // Names without a branch end here; null tells GateToolAsync to try RouteToolAsync.
        return null;
    }

    /// <summary>
    /// Public entry point: gates and runs the call, then annotates the result. A null result from
    /// the gate comes back from TagSingleArrayProperty unchanged.
    /// </summary>
    public static async Task<JObject> ExecuteToolAsync(string toolName, JToken args) {
        return TagSingleArrayProperty(await GateToolAsync(toolName, args));
    }

    /// <summary>
    /// Changes the result in place, adding a field under a looked-up key that names its only
    /// array-valued property. For example, {items:[…], total:3} gains that field set to "items". A
    /// result with two arrays or none is returned as it is, and a result that already holds the key
    /// is never overwritten.
    /// </summary>
    private static JObject TagSingleArrayProperty(JObject result) {
        if (result == null || result[StringTable.Lookup(-1905544489)] != null) {
            return result;
        }
        string arrayName = null;
        foreach (JProperty property in result.Properties()) {
            if (property.Value != null && property.Value.Type == JTokenType.Array) {
                // A second array makes the choice ambiguous, so the scan stops and nothing is
                // added.
                if (arrayName != null) {
                    return result;
                }
                arrayName = property.Name;
            }
        }
        if (arrayName != null) {
            result[StringTable.Lookup(-1905544489)] = arrayName;
        }
        return result;
    }

    /// <summary>
    /// Applies the global checks in a fixed order: the enabled flag, then the status tool, then the
    /// AppVault lock, then the license. Only when all pass does the file dispatch run, followed by
    /// automation routing for names it does not know.
    /// </summary>
    private static async Task<JObject> GateToolAsync(string toolName, JToken args) {
        if (!McpEnvironment.Enabled) {
            return Fail(StringTable.Lookup(-1905552746), StringTable.Lookup(-1905552725));
        }
        // Answered before the lock and license checks, so its payload can show why other calls are
        // refused.
        if (toolName == StringTable.Lookup(-1905547441)) {
            return BuildStatus();
        }
        // While the vault is locked, file tools never run. GuardedCallAsync lets an automation
        // tool through and otherwise returns this lock failure.
        if (AppVault.IsLocked) {
            return await GuardedCallAsync(toolName, args, Fail(StringTable.Lookup(-1905552417), StringTable.Lookup(-1905552402)));
        }
        // The same pattern applies when there is no license, with its own failure. HasLicense runs
        // again on every call.
        if (!HasLicense()) {
            return await GuardedCallAsync(toolName, args, Fail(StringTable.Lookup(-1905552638), StringTable.Lookup(-1905552617)));
        }
        JObject result = await CallWithTimeoutAsync(toolName, args);
        // Any non-null result is final, failures included.
        if (result != null) {
            return result;
        }
        // A name no file tool matched is reported as unknown while automation is off, so
        // automation tools cannot be reached by name in that mode.
        if (!McpEnvironment.IsAutomationEnabled()) {
            return Fail(StringTable.Lookup(-1905562623), toolName + StringTable.Lookup(-1905562597));
        }
        // Only CodedException is converted here. Other exceptions from automation handlers reach
        // the caller of ExecuteToolAsync, and no time limit applies.
        try {
            return await RouteToolAsync(toolName, args);
        } catch (CodedException ex) {
            return Fail(ex.Code, ex.Message);
        }
    }

    /// <summary>
    /// Used when the vault is locked or there is no license. With automation enabled, it runs the
    /// name through RouteToolAsync and keeps the outcome, including a converted CodedException. The
    /// fallback is returned instead when automation is off, or when the outcome's field under the
    /// looked-up key equals the code that RouteToolAsync's final Fail uses for an unmatched name.
    /// </summary>
    private static async Task<JObject> GuardedCallAsync(string toolName, JToken args, JObject fallback) {
        if (McpEnvironment.IsAutomationEnabled()) {
            JObject result;
            try {
                result = await RouteToolAsync(toolName, args);
            } catch (CodedException ex) {
                result = Fail(ex.Code, ex.Message);
            }
            // When result is null the read yields null, which differs from that code, so null is
            // returned rather than the fallback.
            if ((string)result?[StringTable.Lookup(-1905542141)] != StringTable.Lookup(-1905552657)) {
                return result;
            }
        }
        return fallback;
    }

    /// <summary>
    /// Resolves the licensing service from the Autofac container on every call. Any exception, from
    /// a missing registration to a failure inside CanUse, is read as no license.
    /// </summary>
    private static bool HasLicense() {
        try {
            return ContainerService.GetContainer().Resolve<ILicensingService>().CanUse(LicenseFeature.McpServer);
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// Maps automation tool names to UiAutomationTools, VisualAncestorsHelper, SyncService and one
    /// NoteService call. Unlike DispatchToolAsync it ends with a failure instead of null, and
    /// GuardedCallAsync uses that failure's code to tell an unknown name from a real outcome.
    /// </summary>
    private static async Task<JObject> RouteToolAsync(string toolName, JToken args) {
        if (toolName == StringTable.Lookup(-1905552099)) {
            return await UiAutomationTools.GetWindowStateAsync(McpEnvelope.Bool(args, StringTable.Lookup(-1905553258), true));
        }
        if (toolName == StringTable.Lookup(-1905551723)) {
            return await UiAutomationTools.ListElementsAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905553239)), McpEnvelope.Bool(args, StringTable.Lookup(-1905553227), false));
        }
        if (toolName == StringTable.Lookup(-1905551773)) {
            return await UiAutomationTools.ClickAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905553335)));
        }
        if (toolName == StringTable.Lookup(-1905551840)) {
            return await UiAutomationTools.GetPropertyAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905542068)), McpEnvelope.Str(args, StringTable.Lookup(-1905525706)));
        }
        if (toolName == StringTable.Lookup(-1905551819)) {
            // When args is null, the null-conditional index passes null as the value token instead
            // of throwing.
            return await UiAutomationTools.SetPropertyAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905542068)), McpEnvelope.Str(args, StringTable.Lookup(-1905525706)),
                args?[StringTable.Lookup(-1905553321)]);
        }
        if (toolName == StringTable.Lookup(-1905551397)) {
            return await UiAutomationTools.RunCommandAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905542068)), McpEnvelope.Str(args, StringTable.Lookup(-1905527598)),
                args?[StringTable.Lookup(-1905553309)]);
        }
        if (toolName == StringTable.Lookup(-1905552079)) {
            return await UiAutomationTools.CallMethodAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905542068)), McpEnvelope.Str(args, StringTable.Lookup(-1905525706)),
                args?[StringTable.Lookup(-1905553293)], McpEnvelope.Int(args, StringTable.Lookup(-1905553408), 0));
        }
        if (toolName == StringTable.Lookup(-1905551437)) {
            return await UiAutomationTools.TypeTextAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905553335)), McpEnvelope.Str(args, StringTable.Lookup(-1905538406)),
                McpEnvelope.Bool(args, StringTable.Lookup(-1905553385), false));
        }
        if (toolName == StringTable.Lookup(-1905551515)) {
            return await UiAutomationTools.PressKeyAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905553374)), McpEnvelope.Int(args, StringTable.Lookup(-1905553361), 1));
        }
        if (toolName == StringTable.Lookup(-1905551375)) {
            // This tool is not in CallWithTimeoutAsync's write array, so the write check is
            // repeated here with the same code and message.
            if (!McpEnvironment.WriteEnabled) {
                return Fail(StringTable.Lookup(-1905562354), StringTable.Lookup(-1905562331));
            }
            return await NoteService.SaveNoteContent(McpEnvelope.Str(args, StringTable.Lookup(-1905548829)), McpEnvelope.Str(args, StringTable.Lookup(-1905538406)));
        }
        if (toolName == StringTable.Lookup(-1905551542)) {
            return await UiAutomationTools.ListKeyGesturesAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905542068)));
        }
        if (toolName == StringTable.Lookup(-1905551576)) {
            return await UiAutomationTools.WaitForIdleAsync(McpEnvelope.Int(args, StringTable.Lookup(-1905553349), 0));
        }
        if (toolName == StringTable.Lookup(-1905551675)) {
            return await VisualAncestorsHelper.GetElementTreeAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905553239)), McpEnvelope.Bool(args, StringTable.Lookup(-1905553227), false),
                McpEnvelope.Bool(args, StringTable.Lookup(-1905552953), false), McpEnvelope.Int(args, StringTable.Lookup(-1905552936), 0));
        }
        if (toolName == StringTable.Lookup(-1905551481)) {
            return await VisualAncestorsHelper.GetTextsAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905553239)), McpEnvelope.Bool(args, StringTable.Lookup(-1905553227), false));
        }
        if (toolName == StringTable.Lookup(-1905551655)) {
            return await VisualAncestorsHelper.ListItemsAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905542068)), McpEnvelope.Str(args, StringTable.Lookup(-1905525706)),
                McpEnvelope.Int(args, StringTable.Lookup(-1905544474), 0), McpEnvelope.Int(args, StringTable.Lookup(-1905551918), 0),
                McpEnvelope.Str(args, StringTable.Lookup(-1905552919)));
        }
        if (toolName == StringTable.Lookup(-1905551459)) {
            // The value is -1 when args is null or the key is missing, and the key's integer
            // otherwise. For example, no key gives -1 and a key holding 3 gives 3; with args null
            // the check stops before indexing.
            int optionalIndex = args == null || args[StringTable.Lookup(-1905535911)] == null ? -1 : McpEnvelope.Int(args, StringTable.Lookup(-1905535911), 0);
            return await VisualAncestorsHelper.SelectListItemAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905553239)), McpEnvelope.Str(args, StringTable.Lookup(-1905552908)),
                optionalIndex, McpEnvelope.Bool(args, StringTable.Lookup(-1905553023), false), McpEnvelope.Int(args, StringTable.Lookup(-1905553013), 0));
        }
        if (toolName == StringTable.Lookup(-1905551418)) {
            return await VisualAncestorsHelper.ScreenshotTabAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905553004)), McpEnvelope.Str(args, StringTable.Lookup(-1905553335)));
        }
        if (toolName == StringTable.Lookup(-1905551635)) {
            return await VisualAncestorsHelper.ReplaceTextAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905554164)), McpEnvelope.Str(args, StringTable.Lookup(-1905554151)),
                McpEnvelope.Str(args, StringTable.Lookup(-1905552994)), McpEnvelope.Str(args, StringTable.Lookup(-1905552978)));
        }
        if (toolName == StringTable.Lookup(-1905551697)) {
            return await VisualAncestorsHelper.FindElementsAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905553239)), McpEnvelope.Str(args, StringTable.Lookup(-1905538406)));
        }
        if (toolName == StringTable.Lookup(-1905553206)) {
            return await VisualAncestorsHelper.WaitForTextAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905553239)), McpEnvelope.Str(args, StringTable.Lookup(-1905538406)),
                McpEnvelope.Bool(args, StringTable.Lookup(-1905552964), false), McpEnvelope.Int(args, StringTable.Lookup(-1905553013), 0),
                McpEnvelope.Bool(args, StringTable.Lookup(-1905553074), false));
        }
        if (toolName == StringTable.Lookup(-1905551743)) {
            return await VisualAncestorsHelper.FindListItemsAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905542068)), McpEnvelope.Str(args, StringTable.Lookup(-1905525706)),
                McpEnvelope.Str(args, StringTable.Lookup(-1905553055)));
        }
        if (toolName == StringTable.Lookup(-1905553182)) {
            // A nullable result keeps an absent key (null) apart from an explicit false; a present
            // key becomes true or false.
            bool? optionalFlag = args != null && args[StringTable.Lookup(-1905553044)] != null
                ? McpEnvelope.Bool(args, StringTable.Lookup(-1905553044), false)
                : (bool?)null;
            return await VisualAncestorsHelper.SetWindowStateAsync(optionalFlag, McpEnvelope.Bool(args, StringTable.Lookup(-1905553029), false));
        }
        if (toolName == StringTable.Lookup(-1905551494)) {
            return await VisualAncestorsHelper.ScreenshotWindowAsync();
        }
        if (toolName == StringTable.Lookup(-1905553158)) {
            return await VisualAncestorsHelper.GetTopDialogAsync(McpEnvelope.Bool(args, StringTable.Lookup(-1905553145), false));
        }
        if (toolName == StringTable.Lookup(-1905551799)) {
            bool? optionalFlag = args != null && args[StringTable.Lookup(-1905553131)] != null
                ? McpEnvelope.Bool(args, StringTable.Lookup(-1905553131), false)
                : (bool?)null;
            return await VisualAncestorsHelper.SetWindowVisibleAsync(optionalFlag);
        }
        if (toolName == StringTable.Lookup(-1905551557)) {
            // The two SyncService.RunAsync overloads are picked by argument types: a string and a
            // bool here, two ints in the next branch.
            return await SyncService.RunAsync(McpEnvelope.Str(args, StringTable.Lookup(-1905553112)), McpEnvelope.Bool(args, StringTable.Lookup(-1905553097), false));
        }
        if (toolName == StringTable.Lookup(-1905551754)) {
            return await SyncService.RunAsync(McpEnvelope.Int(args, StringTable.Lookup(-1905552702), 0), McpEnvelope.Int(args, StringTable.Lookup(-1905552688), 50));
        }
        if (toolName == StringTable.Lookup(-1905551859)) {
            return await VisualAncestorsHelper.GetFocusAsync();
        }
        if (toolName == StringTable.Lookup(-1905551597)) {
            return await VisualAncestorsHelper.GetMainMenuAsync(McpEnvelope.Bool(args, StringTable.Lookup(-1905552674), false));
        }
        // GuardedCallAsync compares against the code string used here. If only one side changed,
        // an unknown name under lock or without a license would return this failure instead of the
        // lock or license fallback.
        return Fail(StringTable.Lookup(-1905552657), StringTable.Lookup(-1905552768) + toolName + StringTable.Lookup(-1905547971));
    }

    /// <summary>
    /// Builds the payload of the status tool. It reads live settings on each call, so it shows the
    /// lock, license, write mode and automation state at that moment.
    /// </summary>
    private static JObject BuildStatus() {
        // Zero when the provider or its account list is null; otherwise only the accounts that
        // pass IsCountedAccount are counted.
        int accountCount = AccountsProvider.Instance == null || AccountsProvider.Instance.Accounts == null
            ? 0
            : AccountsProvider.Instance.Accounts.Count(IsCountedAccount);
        // Two fields are fixed at true. The write-mode field is null while writes are disabled and
        // otherwise one of two strings chosen by IsWriteOverrideSet. The last field also switches
        // between two strings on WriteEnabled.
        return new JObject {
            [StringTable.Lookup(-1905604550)] = true,
            [StringTable.Lookup(-1905604155)] = true,
            [StringTable.Lookup(-1905604141)] = AppVault.IsLocked,
            [StringTable.Lookup(-1905604130)] = HasLicense(),
            [StringTable.Lookup(-1905604120)] = McpEnvironment.GetAppVersion(),
            [StringTable.Lookup(-1905557146)] = accountCount,
            [StringTable.Lookup(-1905604101)] = McpEnvironment.WriteEnabled,
            [StringTable.Lookup(-1905604212)] = !McpEnvironment.WriteEnabled ? null : McpEnvironment.IsWriteOverrideSet() ? StringTable.Lookup(-1905604189) : StringTable.Lookup(-1905525362),
            [StringTable.Lookup(-1905604171)] = McpEnvironment.AllowLocalFiles,
            [StringTable.Lookup(-1905604275)] = GetCurrentLanguage(),
            [StringTable.Lookup(-1905604260)] = McpEnvironment.IsAutomationEnabled(),
            [StringTable.Lookup(-1905604236)] = StringTable.Lookup(-1905604342),
            [StringTable.Lookup(-1905535710)] = McpEnvironment.WriteEnabled ? StringTable.Lookup(-1905603698) : StringTable.Lookup(-1905604084)
        };
    }

    /// <summary>
    /// Returns null when no localization service is current or reading it throws, so BuildStatus
    /// does not fail on the language lookup.
    /// </summary>
    private static string GetCurrentLanguage() {
        try {
            ILocalizationService localization = Loc.Current;
            return localization?.CurrentLanguage;
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// Delegates to McpEnvelope.Fail and adds nothing.
    /// </summary>
    private static JObject Fail(string code, string message) {
        return McpEnvelope.Fail(code, message);
    }

    /// <summary>
    /// Adds the trimmed detail and a second fixed field only when detail has non-whitespace text.
    /// For example, "  reset " is stored as "reset", while null or "   " leaves the plain failure.
    /// </summary>
    private static JObject Fail(string code, string message, string detail) {
        JObject failure = McpEnvelope.Fail(code, message);
        if (!string.IsNullOrWhiteSpace(detail)) {
            failure[StringTable.Lookup(-1905603742)] = detail.Trim();
            failure[StringTable.Lookup(-1905603719)] = StringTable.Lookup(-1905603824);
        }
        return failure;
    }

    /// <summary>
    /// Builds one tool descriptor with the name, the description and an input schema under
    /// looked-up keys. The schema holds a fixed type value, the properties object and the required
    /// array. A null required list becomes an empty array, so callers may pass either.
    /// </summary>
    private static JObject Tool(string name, string description, JObject properties, string[] required) {
        JObject schema = new JObject {
            [StringTable.Lookup(-1905525955)] = StringTable.Lookup(-1905605469),
            [StringTable.Lookup(-1905553258)] = properties
        };
        schema[StringTable.Lookup(-1905605458)] = new JArray(required ?? new string[0]);
        return new JObject {
            [StringTable.Lookup(-1905547424)] = name,
            [StringTable.Lookup(-1905605441)] = description,
            [StringTable.Lookup(-1905605551)] = schema
        };
    }

    private static JObject Props(params JProperty[] properties) {
        // Each JProperty becomes a member of the new object, and an empty call gives an empty
        // object. Names within one call must differ, because JObject rejects a second property
        // with the same name.
        return new JObject(properties.Cast<object>().ToArray());
    }

    /// <summary>
    /// Describes one input property as a type and a description. When itemsType is given, an items
    /// sub-schema holding only that type is added. In this class only the key that ReadPaths reads
    /// as a JArray uses it, in two tools.
    /// </summary>
    private static JProperty Prop(string name, string type, string description, string itemsType = null) {
        JObject property = new JObject {
            [StringTable.Lookup(-1905525955)] = type,
            [StringTable.Lookup(-1905605441)] = description
        };
        if (itemsType != null) {
            property[StringTable.Lookup(-1905546742)] = new JObject { [StringTable.Lookup(-1905525955)] = itemsType };
        }
        return new JProperty(name, property);
    }

    /// <summary>
    /// Reads transfer sources from either the single key or the list key, never both. A list [a, b]
    /// gives two entries converted by ToPathString, and a single "x" with no list or an empty one
    /// gives ["x"]. Giving both, or neither (a blank single value and no list), throws
    /// CodedException with one shared code and two different messages.
    /// </summary>
    private static IList<string> ReadPaths(JToken args) {
        string singlePath = McpEnvelope.Str(args, StringTable.Lookup(-1905547411));
        // The as-cast yields null when the key is absent or holds a non-array value; either case
        // falls through to the single-key path.
        JArray paths = args?[StringTable.Lookup(-1905582917)] as JArray;
        // An empty array is treated like an absent one.
        if (paths != null && paths.Count > 0) {
            // A blank single value next to a non-empty list is allowed; only a non-blank one
            // conflicts.
            if (!string.IsNullOrWhiteSpace(singlePath)) {
                throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905605533));
            }
            return paths.Select(ToPathString).ToList();
        }
        if (string.IsNullOrWhiteSpace(singlePath)) {
            // A whitespace-only single value counts as missing.
            throw new CodedException(StringTable.Lookup(-1905547005), StringTable.Lookup(-1905605612));
        }
        return new List<string> { singlePath };
    }
}
