/*
 * Interface with one member that returns a database path as a string.
 */
namespace ZenreVo.Interface
{
    public interface IDataBaseAccess
    {
        string DatabasePath();
    }
}
