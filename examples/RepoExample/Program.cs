// Example: prints the newest components of a repository, then syncs a local folder with it and
// prints the report, or the refusal it meets.
using dalneRel;

if (args.Length != 2)
{
    Console.WriteLine("usage: RepoExample <repository config file> <local folder>");
    return 2;
}

var repo = DalneRel.GetRepoClient(args[0], new HttpClient { Timeout = TimeSpan.FromSeconds(5) });
Console.WriteLine($"newest components of {repo.Config.Name}:");
foreach (var component in await repo.GetNewest(true, null))
{
    foreach (var entry in component.Versions!)
    {
        Console.WriteLine($"  {component.Name} ({component.ArtNr}) {entry.ComponentVersion} {entry.VersionType}, {entry.Filename}");
    }
}

Directory.CreateDirectory(args[1]);
try
{
    await repo.SyncComponents(args[1], false, null, true, null);
    Console.WriteLine("report:");
    foreach (var info in (await repo.ReadReport(args[1]))!)
    {
        Console.WriteLine($"  {info.Name} ({info.ArtNr}) {info}");
    }
}
catch (DalneRelException e)
{
    Console.WriteLine("sync refused: " + e.Message);
}
return 0;
