namespace Renderer3D
{
    /// <summary>
    /// Struct used to store position information. 
    /// </summary>
    struct byte3
    {
        /// <summary>
        /// Each component holds only 0 to 255.
        /// </summary>
        public byte X;
        public byte Y;
        public byte Z;

        public byte3(byte x, byte y, byte z)
        {
            X = x;
            Y = y;
            Z = z;
        }


    }

}
