// Stand-in for RobotStudio's SDK: the controller's file system, a local folder.
using System.IO;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi.FileSystem
{
    /// <summary>
    /// Controller paths map onto the root folder: "$NAME/rest" to root/NAME/rest, relative paths to root/path;
    /// absolute local paths (as GetEnvironmentVariable returns them) are used as they are.
    /// </summary>
    public class RobFileTransfer
    {
        private readonly string root;

        internal RobFileTransfer(string root) { this.root = root; }

        public Task CreateDirectory(string path)
        {
            Directory.CreateDirectory(Local(path));
            return Task.CompletedTask;
        }

        public Task<bool> DirectoryExists(string path) => Task.FromResult(Directory.Exists(Local(path)));

        public Task<bool> FileExists(string path) => Task.FromResult(File.Exists(Local(path)));

        public Task GetFile(string remotePath, string localPath)
        {
            File.Copy(Local(remotePath), localPath, true);
            return Task.CompletedTask;
        }

        public Task<Stream> GetStream(string remotePath) => Task.FromResult<Stream>(new MemoryStream(File.ReadAllBytes(Local(remotePath))));

        public Task PutFile(string localPath, string remotePath)
        {
            File.Copy(localPath, Local(remotePath), true);
            return Task.CompletedTask;
        }

        private string Local(string path)
        {
            if (path.StartsWith("$"))
                return Path.Combine(root, path.Substring(1).TrimStart('/', '\\'));
            return Path.IsPathRooted(path) ? path : Path.Combine(root, path);
        }
    }
}
