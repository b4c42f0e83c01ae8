/*
 * Module description holding name, status, mode and path, all as plain strings.
 */
namespace Entities
{
    public struct NetModule
    {
        public string name;
        public string status;
        public string mode;
        public string path;
    }
}
