/*
 * How the optional local AI is set up: the app's data folder name, the environment variables that
 * turn it off or point at another model file, and the default model with its download address,
 * SHA-256 and size. The model file is the one named by the model variable, else
 * <LocalApplicationData>/<AppDataFolderName>/models/<DefaultModelFileName>.
 */
namespace FortuneKit.LocalAi;

public sealed record LocalAiOptions(
    string AppDataFolderName,
    string EnvDisable,
    string EnvModelPath,
    string DefaultModelFileName,
    string DefaultModelDownloadUrl,
    string DefaultModelSha256,
    long DefaultModelExpectedSize)
{
    /// <summary>The disable variable counts as set when it holds anything but whitespace.</summary>
    public bool IsDisabled => !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable(EnvDisable));

    internal string ResolveModelPath()
    {
        var configured = Environment.GetEnvironmentVariable(EnvModelPath);
        return string.IsNullOrWhiteSpace(configured)
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDataFolderName, "models", DefaultModelFileName)
            : configured.Trim();
    }
}
