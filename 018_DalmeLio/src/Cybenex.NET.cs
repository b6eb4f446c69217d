public static partial class AssemblyResolver{
  /// <summary>
  /// Maps a simple assembly name to the path of an assembly file inside a folder of that name.
  /// RegisterAssemblyDirectories fills it, and ResolveAssembly checks it before trying any
  /// versioned folder.
  /// </summary>
  private static readonly System.Collections.Generic.Dictionary<string, string>knownAssemblies = new System.Collections.Generic.Dictionary<string, string>();
  /// <summary>
  /// Maps the part of a folder name before its first underscore to that folder's full path.
  /// ResolveAssembly uses it only when the requested name carries no version.
  /// </summary>
  private static readonly System.Collections.Generic.Dictionary<string, string>versionedDirectories = new System.Collections.Generic.Dictionary<string, string>();
  /// <summary>
  /// Set by InitializePaths and combined into candidate paths by ResolveAssembly, so
  /// InitializePaths has to run before any resolution that gets past the early returns.
  /// </summary>
  private static string baseDirectory;
  private sealed partial class ResolveContext {
    public string SimpleName;
  }
/// <summary>
/// Has the AppDomain.AssemblyResolve handler shape. It tries an assembly already loaded into the
/// domain, then a file under the application base, then knownAssemblies, then a folder built from
/// name and version, and returns null when every step misses.
/// </summary>
public static System.Reflection.Assembly ResolveAssembly(object sender,System.ResolveEventArgs args){ResolveContext context=new ResolveContext();System.Reflection.AssemblyName requested=new System.Reflection.AssemblyName(args.Name);context.SimpleName=requested.Name;System.Reflection.Assembly loaded;
if((loaded=System.Linq.Enumerable.FirstOrDefault(System.AppDomain.CurrentDomain.GetAssemblies(),context.IsRequested))!=null){return loaded;}if(args.Name.StartsWith("")){context.SimpleName=args.Name.Split(new char[]{','},2)[0]+"";string nativePath;if(System.IO.File.Exists(nativePath=System.IO.Path.Combine(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase,System.Environment.Is64BitProcess?"":"",context.SimpleName)))return System.Reflection.Assembly.LoadFrom(nativePath);}
// The suffix checks end resolution with null before any dictionary or disk lookup. The versioned
// folder name is formatted from requested.Name and requested.Version.
if(context.SimpleName.EndsWith("")||context.SimpleName.EndsWith(""))return null;string versionFolder;string knownPath;if(knownAssemblies.TryGetValue(context.SimpleName,out knownPath))return System.Reflection.Assembly.LoadFrom(knownPath);versionFolder=string.Format("",requested.Name,requested.Version);string candidatePath=System.IO.Path.Combine(baseDirectory,"",versionFolder,requested.Name+"");string versionedDirectory;
// When the request has no version, the folder registered under SimpleName replaces the formatted
// candidate. The file name still comes from requested.Name.
if(requested.Version==null&&versionedDirectories.TryGetValue(context.SimpleName,out versionedDirectory))candidatePath=System.IO.Path.Combine(versionedDirectory,requested.Name+"");if(System.IO.File.Exists(candidatePath))return System.Reflection.Assembly.LoadFrom(candidatePath);return null;}
/// <summary>
/// A null path falls back to the domain's ApplicationBase, or to an empty string if that is also
/// null.
/// </summary>
public static void InitializePaths(string path){if(path==null){path=System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase??string.Empty;}
baseDirectory=path;
// Directory.EnumerateDirectories throws if this folder does not exist. The indexer makes later
// folders with the same prefix overwrite earlier ones: "Lib_2" gives the key "Lib". Because the
// check is IndexOf > 0, a name with no underscore, or one that starts with "_", is kept whole.
RegisterAssemblyDirectories(System.IO.Path.Combine(baseDirectory,""));RegisterAssemblyDirectories(System.IO.Path.Combine(baseDirectory,""));foreach(string directory in System.IO.Directory.EnumerateDirectories(System.IO.Path.Combine(baseDirectory,""))){string folderName=System.IO.Path.GetFileName(directory);string key=folderName.IndexOf('_')>0?folderName.Substring(0,folderName.IndexOf('_')):folderName;versionedDirectories[key]=directory;
}}
/// <summary>
/// A missing directory is skipped quietly, unlike the enumeration in InitializePaths.
/// </summary>
private static void RegisterAssemblyDirectories(string path){if(!System.IO.Directory.Exists(path)){return;}
foreach(string directory in System.IO.Directory.EnumerateDirectories(path)){System.IO.DirectoryInfo info=new System.IO.DirectoryInfo(directory);string assemblyPath=System.IO.Path.Combine(directory,info.Name+"");
// A subfolder is registered only if it holds a file named after itself. Across both calls from
// InitializePaths, the later registration of the same name wins.
if(System.IO.File.Exists(assemblyPath))knownAssemblies[info.Name]=assemblyPath;}}
}
internal static partial class PasswordStrengthEvaluator{
  [System.Serializable]
  private sealed partial class PredicateCache {
    public static readonly PasswordStrengthEvaluator.PredicateCache Instance=new PasswordStrengthEvaluator.PredicateCache();
    /// <summary>
    /// Built on first use from Instance.MatchesCharacter and stored, so later evaluations reuse one
    /// delegate.
    /// </summary>
    public static System.Func<char, bool>CachedCharPredicate;
    public PredicateCache() { }
  }
/// <summary>
/// Null or empty input is Weak. Otherwise one point is given for length of at least 8, one for any
/// digit and one for any character MatchesCharacter accepts. A score of 0–1 is Weak, 2 is Fair and
/// 3 is Strong. For example, "abcdefg1" scores 2 (Fair) unless some character also matches.
/// </summary>
public static SignalStrength EvaluatePasswordStrength(string password){if(string.IsNullOrEmpty(password)){return SignalStrength.Weak;}int score=(password.Length>=8?1:0)+(System.Linq.Enumerable.Any(password,char.IsDigit)!=false?1:0)+(System.Linq.Enumerable.Any(password,PredicateCache.CachedCharPredicate??(PredicateCache.CachedCharPredicate=new System.Func<char,bool>(PredicateCache.Instance.MatchesCharacter)))!=false?1:0);if(score<3){if(score<2){return SignalStrength.Weak;
}return SignalStrength.Fair;}return SignalStrength.Strong;}
/// <summary>
/// The inner lookup uses a key built from the enum name, and its result is passed as the second
/// argument of the outer lookup.
/// </summary>
public static string GetStrengthLabel(SignalStrength strength){return DalmeLio.Core.Localization.Loc.Get("",DalmeLio.Core.Localization.Loc.Get(""+strength.ToString()));}
}
public static partial class JumpListSetup{
  public static async System.Threading.Tasks.Task BuildJumpListAsync(){JumpListHolder holder=new JumpListHolder();
// The list is built only after a fixed five-second wait.
await System.Threading.Tasks.Task.Delay(5000);
// The folder containing the executing assembly is the base for the application paths, the icons
// and each working directory.
string appDirectory=new System.IO.DirectoryInfo(System.Reflection.Assembly.GetExecutingAssembly().Location)?.Parent?.FullName;
string iconDirectory=System.IO.Path.Combine(appDirectory,"");
holder.JumpList=new System.Windows.Shell.JumpList();
// The first two tasks start files in appDirectory and pass the current skin's Base, or empty, as
// arguments. The last two start the executing assembly itself.
System.Windows.Shell.JumpTask firstTask=new System.Windows.Shell.JumpTask(){Title=DalmeLio.Core.Localization.Loc.Get(""),Description=DalmeLio.Core.Localization.Loc.Get(""),ApplicationPath=System.IO.Path.Combine(appDirectory,""),Arguments=NeatView.Misc.AppSkin.Current.Base??string.Empty,WorkingDirectory=new System.IO.DirectoryInfo(System.Reflection.Assembly.GetExecutingAssembly().Location)?.Parent?.FullName,IconResourcePath=System.IO.Path.Combine(iconDirectory,""),IconResourceIndex=0};
System.Windows.Shell.JumpTask secondTask=new System.Windows.Shell.JumpTask(){Title=DalmeLio.Core.Localization.Loc.Get(""),Description=DalmeLio.Core.Localization.Loc.Get(""),ApplicationPath=System.IO.Path.Combine(appDirectory,""),Arguments=NeatView.Misc.AppSkin.Current.Base??string.Empty,WorkingDirectory=new System.IO.DirectoryInfo(System.Reflection.Assembly.GetExecutingAssembly().Location)?.Parent?.FullName,IconResourcePath=System.IO.Path.Combine(iconDirectory,""),IconResourceIndex=0};
System.Windows.Shell.JumpTask thirdTask=new System.Windows.Shell.JumpTask(){Title=DalmeLio.Core.Localization.Loc.Get(""),Description=DalmeLio.Core.Localization.Loc.Get(""),ApplicationPath=System.Reflection.Assembly.GetExecutingAssembly().Location,Arguments="",IconResourcePath=System.IO.Path.Combine(iconDirectory,""),WorkingDirectory=new System.IO.DirectoryInfo(System.Reflection.Assembly.GetExecutingAssembly().Location)?.Parent?.FullName,IconResourceIndex=0};
System.Windows.Shell.JumpTask fourthTask=new System.Windows.Shell.JumpTask(){Title=DalmeLio.Core.Localization.Loc.Get(""),Description=DalmeLio.Core.Localization.Loc.Get(""),ApplicationPath=System.Reflection.Assembly.GetExecutingAssembly().Location,Arguments="",IconResourcePath=System.IO.Path.Combine(iconDirectory,""),WorkingDirectory=new System.IO.DirectoryInfo(System.Reflection.Assembly.GetExecutingAssembly().Location)?.Parent?.FullName,IconResourceIndex=0};
holder.JumpList.JumpItems.Add(firstTask);
holder.JumpList.JumpItems.Add(secondTask);
holder.JumpList.JumpItems.Add(thirdTask);
holder.JumpList.JumpItems.Add(fourthTask);
// The list is built here but applied through GuiUtils.Invoke with true, which runs
// holder.ApplyJumpList.
NeatView.Misc.GuiUtils.Invoke(new System.Action(holder.ApplyJumpList),true);}
  private sealed partial class JumpListHolder {
    /// <summary>
    /// Carries the built list from BuildJumpListAsync to ApplyJumpList.
    /// </summary>
    public System.Windows.Shell.JumpList JumpList;
    public JumpListHolder() { }
  }
}
