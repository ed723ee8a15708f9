/*
 * Wraps a DataInputStream opened on the given path and hands it out through GetStream; the
 * parameterless constructor leaves the stream null.
 */
namespace GarvoVan.apex3
{
    
    
    public class BinFileWeb
    {
        
        private DataInputStream _stream;
        
        private bool _opened;
        
        private int _offset;
        
        private byte[] _data;
        
        public BinFileWeb()
        {
        }
        
        public BinFileWeb(string path)
        {
            this._stream = new DataInputStream(path);
        }
        
        public DataInputStream GetStream()
        {
            return this._stream;
        }
    }
}
