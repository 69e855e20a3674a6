/*
 * Names the two flush kinds, normal and hash, that readers pass to their base class.
 */
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FlushingConfigs.Utils
{
    public enum FlushDataType
    {
        normal, hash
    }
}
