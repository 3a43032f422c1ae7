/*
 * Provides a single lazily created instance that produces a resource string through reflection. A
 * method name, a type name and a property name are held as decoded text fields. CrtImg invokes the
 * named method on the executing assembly object to get a stream, trying up to three resource
 * names, and passes that stream to the constructor of the named type. _crtRes reads that object
 * back through the named property, converts it to bytes and takes every fourth byte to build a
 * 62-character string, which GetResourceString returns.
 */
namespace Core.Licensing
{
    using System;
    using System.Reflection;

    [System.Serializable]
    internal sealed class Ressources
    {
        /// <summary>
        /// The instance is created once, under the syncRoot lock in GetInstance.
        /// </summary>
        private static Ressources instance = null;
        private static object syncRoot = new object();

        private object crtImg;

        /// <summary>
        /// These fields are decoded when the instance is constructed, which happens only through
        /// GetInstance.
        /// </summary>
        private string resStr1 = CryptoHelper.DecodeBase64Text("wH8HcyzalOOIjJ7TDyA8cYKrL2G0Aqp7Cky92QIWKKmJjQEW39fSRQ==");
        private string resStr1b = CryptoHelper.DecodeBase64Text("UEA67eDbT7pg+QLdf/NVRa3H0zoNRBXBh8FkxnjEs+IpCbxk2+0TDJ+KJkooE8sL");
        private string resStr1c = CryptoHelper.DecodeBase64Text("+rnEkYBxsgFTyrEBlp0vBstepZ9sCpZO");
        private string resStrMb = CryptoHelper.DecodeBase64Text("r321dSx789m9Zm4WJmAXj1jC2C53mbrIzskDzAfSbHM=");
        private string resStrIbm = CryptoHelper.DecodeBase64Text("mwaFOkjDvbRSWk3PWHNbVmpiSZDnHdXfqL4gSmxmr+VxitPkLDRX2ZWLaKLz4T09");
        private string resStrIbmSrc = CryptoHelper.DecodeBase64Text("wFQd66CGDERZy+qrVYvljxXztktNWSJMXLzQV16IxEA=");
        private string resStrIMb = CryptoHelper.DecodeBase64Text("LzIKOpCgpPIhLdngLgVTMmwSxgxuOezOEKbDhqNgxdf+XJctpyarog==");

        /// <summary>
        /// self is the assembly holding this class and supplies the stream method target, while
        /// selfT is the type searched for the named property.
        /// </summary>
        private System.Reflection.Assembly self = System.Reflection.Assembly.GetExecutingAssembly();
        private Type selfT = typeof(Ressources);

        /// <summary>
        /// verhindert instanziierung von ausserhalb, singleton
        /// </summary>
        private Ressources() { }

        public static Ressources GetInstance()
        {
            lock (syncRoot)
            {
                if (instance == null)
                {
                    instance = new Ressources();
                }
                return instance;
            }
        }

        private object CrtImg
        {
            get
            {
                // check ob private object crtImg noch leer ist,
                // falls nicht wird es nicht neu erstellt!:
                if (crtImg == null)
                {
                    // The fallback order is the first name, then the second, then the assembly's
                    // simple name plus a suffix. If SelfRef finds no method it returns null, and
                    // Invoke then throws, so the next attempt runs. An exception from the third
                    // attempt is not caught.
                    try
                    {
                        //create instance...
                        crtImg = Activator.CreateInstance(Type.GetType(this.resStrIbm + StringLookup.ii(-1439177612) +
                            this.resStrIbmSrc), (System.IO.Stream)this.SelfRef.Invoke(this.self, new object[1] { this.resStr1 }));
                    }
                    catch
                    {
                        try
                        {
                            //create instance...
                            crtImg = Activator.CreateInstance(Type.GetType(this.resStrIbm + StringLookup.ii(-1439177612) +
                                this.resStrIbmSrc), (System.IO.Stream)this.SelfRef.Invoke(this.self, new object[1] { this.resStr1b }));
                        }
                        catch
                        {
                            //create instance...
                            crtImg = Activator.CreateInstance(Type.GetType(this.resStrIbm + StringLookup.ii(-1439177612) +
                                this.resStrIbmSrc), (System.IO.Stream)this.SelfRef.Invoke(this.self, new object[1] { this.self.GetName().Name + this.resStr1c }));
                        }
                    }
                }
                // Once created, the object is cached, and later reads skip the reflection calls.
                return crtImg;
            }
        }

        public static string ResolveString(string text)
        {
            // Delegates to CryptoHelper's default-key decryption.
            return CryptoHelper.DecryptWithDefaultKey(text);
        }

        /// <summary>
        /// ausgabe private INSTANZ-member _crtRes
        /// </summary>
        public string GetResourceString()
        {
            return this._crtRes;
        }

        /// <summary>
        /// enthält decodierten string
        /// </summary>
        private string _crtRes
        {
            get
            {
                // SelfRefP looks up a non-public instance property of this class by name, and its
                // value is read from this instance.
                byte[] cn = CryptoHelper.ImageToBytes(this.SelfRefP.GetValue(this, null));
                string _crtity = string.Empty;
                // i counts 62 characters while j picks bytes 4, 8, …, 248, so the array needs at
                // least 249 bytes or indexing throws. Each picked byte becomes the char with that
                // code.
                for (int i = 0, j = 4; i < 62; i++, j += 4)
                    _crtity += ((char)cn[j]).ToString();

                return _crtity;
            }
        }

        private System.Reflection.MethodInfo SelfRef
        {
            get
            {
                // GetType on the Assembly object gives its runtime type, so the method is searched
                // on that type and not on the types the assembly contains. The lookup yields null
                // unless a public instance method with that name takes exactly one string.
                Type selfType = this.self.GetType();
                return selfType.GetMethod(this.resStrMb, BindingFlags.Public | BindingFlags.Instance, null,
                    new Type[] { typeof(string) }, null);
            }
        }

        private System.Reflection.PropertyInfo SelfRefP
        {
            get
            {
                // The lookup yields null when no non-public instance property has that name.
                return this.selfT.GetProperty(this.resStrIMb, BindingFlags.NonPublic | BindingFlags.Instance);
            }
        }
    }
}
