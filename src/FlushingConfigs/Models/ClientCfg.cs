/*
 * Wraps already built client configuration text as the table-less model clientCfg, returning it
 * unchanged. DataSite 1 sends it to the server but keeps it out of the client object.
 */
using FlushingConfigs.Utils;

namespace FlushingConfigs.Models
{
    /// <summary>
    /// 压缩后的客户端配置, 作为一个模型发送到服务器.
    /// </summary>
    class ClientCfg : AFlushedInfo
    {
        readonly string jsSource;

        public ClientCfg(string jsSource) : base("", "clientCfg", FlushDataType.normal)
        {
            this.jsSource = jsSource;
            description = "客户端配置";
            DataSite = 1;
        }

        public override string Json()
        {
            return jsSource;
        }
    }
}
