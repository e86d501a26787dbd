/*
 * Holds one posted value: its name, its raw bytes and a type code that defaults to 0.
 */
namespace ralnoTia.Models
{
    public class HttpListenerPostValueModel
    {
        public string name;

        public int type = 0;

        public byte[] datas;
    }
}
