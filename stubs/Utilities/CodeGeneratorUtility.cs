// Stand-in for the Utilities library: random codes that name contracts and orders.
using System.Security.Cryptography;

namespace Utilities;

public static class CodeGeneratorUtility
{
    private const string Characters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    public static string GetCode(string prefix, int length) => GetCode(prefix, length, false, length);

    public static string GetCode(string prefix, int length, bool grouped, int groupSize)
    {
        var code = RandomNumberGenerator.GetString(Characters, length);
        return grouped ? prefix + "-" + string.Join("-", code.Chunk(groupSize).Select(x => new string(x))) : prefix + code;
    }
}
