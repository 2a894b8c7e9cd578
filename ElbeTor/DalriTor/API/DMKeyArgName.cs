namespace ElbeTor.DalriTor.API
{
    /// <summary>
    /// Command-line argument that carries an activation key, as "-key=dmauth://KEY" when the
    /// program is started through its URL scheme.
    /// </summary>
    class DMKeyArgName
    {
        public override string ToString()
        {
            return "-key=";
        }
    }
}
