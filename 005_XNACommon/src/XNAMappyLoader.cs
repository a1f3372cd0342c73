using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;

using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace XNACommon
{
    /// <summary>
    /// Reads a binary level of four Int32 header values followed by Int32 tile data, indexed as [x,
    /// y, layer, field].
    /// </summary>
    public class XNAMappyLoader
    {
        private enum eFormatIndex
        {
            /// <summary>
            /// Field 0 of every tile is its tile index and must not be negative.
            /// </summary>
            eTileIndex = 0	// first one is reserved for tile index
        }


        private BinaryReader mFileStream		= null;
        private int[,,,] maTile;

        private int mnMapX;
	    private int mnMapY;
	    private int mnTileX;
	    private int mnTileY;

        private bool mbInitialised;


        public int GetMapX() { return mnMapX; }
        public int GetMapY() { return mnMapY; }
        public int GetTileX() { return mnTileX; }
        public int GetTileY() { return mnTileY; }

        public XNAMappyLoader()
        {
            mbInitialised = false;
        }

        public bool IsInitialised()
        {
            return mbInitialised;
        }

        // For levels to be defined by creating bitmap from mappy code
        // we play safe and use 32x32 tile size and 32x32 maximum map size
        public void Load(string lLevelName, int lnLayers, int lnDataFields) 
        {
            mnMapX = 32;	// may get over-written if file found
            mnMapY = 32;	// may get over-written if file found
            mnTileX = 32;	// may get over-written if file found
            mnTileY = 32;	// may get over-written if file found

            // Paths are relative to the title's install folder; a missing file throws from
            // FileStream. The file closes when Load returns or throws.
            lLevelName = Path.Combine(StorageContainer.TitleLocation, lLevelName);
            using BinaryReader lFile = mFileStream = new BinaryReader(new FileStream(lLevelName, FileMode.Open, FileAccess.Read));

            // Read in map dimensions
            mnMapX = mFileStream.ReadInt32();
            mnMapY = mFileStream.ReadInt32();
            mnTileX = mFileStream.ReadInt32();
            mnTileY = mFileStream.ReadInt32();

            if (mnMapX <= 0) throw new Exception("Corrupted map file");
            if (mnMapY <= 0) throw new Exception("Corrupted map file");
            if (mnTileX <= 0) throw new Exception("Corrupted map file");
            if (mnTileY <= 0) throw new Exception("Corrupted map file");

            // Example: a 32x32 map with 2 layers and 3 fields reads 32*32*2*3 = 6144 integers
            // after the header.
            maTile = new int[mnMapX, mnMapY, lnLayers, lnDataFields];

            // Layer is the outermost loop and y the innermost among positions, so the file stores
            // each layer column by column.
            for (int layer = 0; layer < lnLayers; ++layer)
            {
                for (int x = 0; x < mnMapX; ++x)
                {
                    for (int y = 0; y < mnMapY; ++y)
                    {
                        for (int field = 0; field < lnDataFields; ++field)
                        {
                            maTile[x, y, layer, field] = mFileStream.ReadInt32();

                            // Sanity check
                            if ((field == (int)eFormatIndex.eTileIndex) && (maTile[x, y, layer, field] < 0))
                                throw new Exception("Corrupted map file");
                        }
                    }
                }
            }

            // Only set after every value has been read and checked; a throw above leaves it false.
            mbInitialised = true;
        }

        public void SetTileIndex(int x, int y, int lnMapLevel, int lnValue)
        {
            maTile[x, y, lnMapLevel, (int)eFormatIndex.eTileIndex] = lnValue;
        }

        /// <summary>
        /// Coordinates off the map return 0, but the layer index is not range-checked.
        /// </summary>
        public int GetTileIndex(int x, int y, int lnMapLevel)
        {
            if (x < 0) return 0; // assumes a blank (or background?) tile is at index zero
            if (y < 0) return 0;
            if (x >= mnMapX) return 0;
            if (y >= mnMapY) return 0;
            return maTile[x, y, lnMapLevel, (int)eFormatIndex.eTileIndex];
        }

        /// <summary>
        /// Stored indices are treated as one-based here, so a stored 0 gives -1, as does any
        /// position off the map.
        /// </summary>
        public int GetZeroBasedTileIndex(int x, int y, int lnMapLevel)
        {
            if (x < 0) return -1;
            if (y < 0) return -1;
            if (x >= mnMapX) return -1;
            if (y >= mnMapY) return -1;
            return maTile[x, y, lnMapLevel, (int)eFormatIndex.eTileIndex] - 1;
        }

        /// <summary>
        /// Releases only the tile array; mbInitialised stays true afterwards.
        /// </summary>
        public void Dispose()
        {
            maTile = null;
        }

    }
}
