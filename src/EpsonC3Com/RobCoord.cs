/*
 * Models robot positions as numeric values, each with a lower limit, an upper limit and a fallback
 * "norm" value. Coord holds one such value, and its Check method tests the limits, optionally
 * resetting an out-of-range value to its norm. XYZ groups six Coords for a Cartesian pose, and
 * JntAngl groups six Coords for the joint angles, each with hard-coded limits. Every constructor
 * of the two groups calls InitBounds first, because InitBounds creates the Coord objects that the
 * later value assignments write into. Each CheckCoord tests all six members, so one bad axis does
 * not stop the others from being checked or reset.
 */
using System;

namespace EpsonC3Com
{
    public class RobCoord
    {
        public RobCoord()
        {
        }

        // ===================================================================================
        // COORD - RobCoord
        // ===================================================================================
        #region COORD

        public class Coord
        {
            /// <summary>
            /// Current value. The limits below only take effect when Check is called; assigning
            /// Real or Str is never restricted.
            /// </summary>
            private Double val;
            /// <summary>
            /// Inclusive lower limit. It stays 0 when the single-argument constructor is used.
            /// </summary>
            private Double min;
            private Double max;
            /// <summary>
            /// Value written back by Check(true) when val lies outside min..max. The three-bound
            /// constructor also uses it as the starting value.
            /// </summary>
            private Double norm;
            
            /// <summary>
            /// Leaves min, max and norm at 0, so Check fails for any value below or above zero
            /// until SetBound is called.
            /// </summary>
            public Coord(Double inCoord)
            {
                this.val = inCoord;
            }

            public Coord(Double minVal, Double maxVal, Double normVal)
            {
                this.min = minVal;
                this.max = maxVal;
                this.norm = normVal;
                this.val = normVal;
            }

            public Coord(Double inCoord, Double minVal, Double maxVal, Double normVal)
            {
                this.min = minVal;
                this.max = maxVal;
                this.norm = normVal;
                this.val = inCoord;
            }

            /// <summary>
            /// Replaces only the limits and norm. The current value is kept and is not re-checked
            /// here.
            /// </summary>
            public void SetBound(Double minVal, Double maxVal, Double normVal)
            {
                this.min = minVal;
                this.max = maxVal;
                this.norm = normVal;
            }

            public Double Real
            {
                get { return this.val; }
                set { this.val = value; }
            }

            /// <summary>
            /// Text form of the value using invariant culture, so the decimal separator is always
            /// "." regardless of the machine's locale.
            /// </summary>
            public String Str
            {
                get { return this.val.ToString(System.Globalization.CultureInfo.InvariantCulture); }
                set { this.val = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture); }
            }

            /// <summary>
            /// Both ends are inclusive. For example, y in XYZ has limits 200..450 and norm 200: a
            /// value of 450 passes, while 500 makes Check(true) store 200 and return false.
            /// </summary>
            public Boolean Check(Boolean normalize)
            {
                if (this.val < min || this.val > max)
                {
                    if (normalize) this.val = this.norm;
                    return false;
                }
                else return true;
            }
        }
        #endregion

        // ===================================================================================
        // XYZ
        // ===================================================================================
        #region XYZ

        public class XYZ
        {
            /// <summary>
            /// Public fields. Code that replaces one with another Coord also replaces that axis's
            /// limits.
            /// </summary>
            public Coord x = null, y = null, z = null, u = null, v = null, w = null;

            /// <summary>
            /// Every axis starts at its norm value from InitBounds, for example y = 200 and the
            /// rest 0.
            /// </summary>
            public XYZ()
            {
                InitBounds();
            }

            public XYZ(Double xI, Double yI, Double zI)
            {
                InitBounds();
                this.x.Real = xI;
                this.y.Real = yI;
                this.z.Real = zI;
                // With this constructor u, v and w are always 0.
                this.u.Real = 0.0D;
                this.v.Real = 0.0D;
                this.w.Real = 0.0D;
            }

            public XYZ(Double xI, Double yI, Double zI, Double uI, Double vI, Double wI)
            {
                InitBounds();
                this.x.Real = xI;
                this.y.Real = yI;
                this.z.Real = zI;
                this.u.Real = uI;
                this.v.Real = vI;
                this.w.Real = wI;
            }


            /// <summary>
            /// Returns a new pose with x and v negated. For example (10, 250, 5, 30, 40, 50)
            /// becomes (-10, 250, 5, 30, -40, 50). The result gets fresh default limits from its
            /// own constructor; limits changed on this instance are not carried over.
            /// </summary>
            public XYZ ConvertTool()
            {
                return (new XYZ(-1.0 * this.x.Real, this.y.Real, this.z.Real, this.u.Real, -1.0 * this.v.Real, this.w.Real));
            }

            public Boolean CheckCoord(Boolean normalize)
            {
                // Each Check is run separately rather than stopping at the first failure, so with
                // normalize true every out-of-range axis is reset to its norm in one call.
                Boolean retVal = true;

                if (!this.x.Check(normalize)) retVal = false;
                if (!this.y.Check(normalize)) retVal = false;
                if (!this.z.Check(normalize)) retVal = false;
                if (!this.u.Check(normalize)) retVal = false;
                if (!this.v.Check(normalize)) retVal = false;
                if (!this.w.Check(normalize)) retVal = false;

                return retVal;
            }

            #region MOJE METODY

            //Inicializace bound hodnot - tady je dano, jak mohou byt 
            //jednotlive osy robota omezeny
            private void InitBounds()
            {
                // Limits for x, y and z are -400..400, 200..450 and 0..400, and u, v and w each
                // allow -180..180. The norm of y is 200, its lower limit, because 0 would itself
                // be out of range.
                this.x = new Coord(-400.0, 400.0, 0.0);
                this.y = new Coord(200.0, 450.0, 200);
                this.z = new Coord(0.0, 400.0, 0.0);
                this.u = new Coord(-180.0, 180.0, 0.0);
                this.v = new Coord(-180.0, 180.0, 0.0);
                this.w = new Coord(-180.0, 180.0, 0.0);
            }

            //Nastaveni hodnot konkretni bound hodnoty
            private void SetBounds(CoordName numCoord, Double minVal, Double maxVal, Double normVal)
            {
                // A CoordName outside X..W falls through to default and changes nothing.
                switch (numCoord)
                {
                    case CoordName.X:
                        this.x.SetBound(minVal, maxVal, normVal);
                        break;
                    case CoordName.Y:
                        this.y.SetBound(minVal, maxVal, normVal);
                        break;
                    case CoordName.Z:
                        this.z.SetBound(minVal, maxVal, normVal);
                        break;
                    case CoordName.U:
                        this.u.SetBound(minVal, maxVal, normVal);
                        break;
                    case CoordName.V:
                        this.v.SetBound(minVal, maxVal, normVal);
                        break;
                    case CoordName.W:
                        this.w.SetBound(minVal, maxVal, normVal);
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// The numbers follow the order of the fields x to w.
            /// </summary>
            public enum CoordName : int
            {
                X = 0,
                Y = 1,
                Z = 2,
                U = 3,
                V = 4,
                W = 5
            }

            #endregion
        }
        #endregion

        // ===================================================================================
        // JntAngle - RobCoord
        // ===================================================================================
        #region JOINT ANGLES

        public class JntAngl
        {
            // základní parametry - pootočení jednotlivých ramen
            public Coord J1 ;
            /// <summary>
            /// The joints are built by InitBounds. Until a constructor or InitBounds has run, they
            /// are null.
            /// </summary>
            public Coord J2 ;
            public Coord J3 ;
            public Coord J4 ;
            public Coord J5 ;
            public Coord J6 ;
            #region OBRÁZEK
            /* OBRÁZEK
             * 
             *                 /   (J6 - točka chapáku je robot pootočen o 360°)
             *                /\    J5
             *               /  \
             *              /    \
             *             /      \
             *            /        \
             *           |          \
             *           |===\       >\
             *           |---| \       \
             *               <===>\       \
             *             <-J2,3-> \       \
             *                   <4>\       \
             *                       <1>     |   NETOPÝRÍ UCHO
             * 
             *                             PŘEDNÍ VIDOK
             */
            #endregion

            public JntAngl()
            {
                // All six joints start at 0, which lies inside every joint's range.
                InitBounds();
            }

            public JntAngl(Double J1in, Double J2in, Double J3in, Double J4in, Double J5in, Double J6in)
            {
                InitBounds();
                J1.Real = J1in;
                J2.Real = J2in;
                J3.Real = J3in;
                J4.Real = J4in;
                J5.Real = J5in;
                J6.Real = J6in;
            }

            /// <summary>
            /// The array must be non-null, because its Length is read. Any length other than 6 is
            /// ignored without error, and every joint keeps its norm value of 0.
            /// </summary>
            public JntAngl(Double[] JntIn)
            {
                InitBounds();
                if (JntIn.Length == 6)
                {//počet pootočení jednotlivých kloubů musí být 6 - jednotlivý 6 os robota
                    J1.Real = JntIn[0];
                    J2.Real = JntIn[1];
                    J3.Real = JntIn[2];
                    J4.Real = JntIn[3];
                    J5.Real = JntIn[4];
                    J6.Real = JntIn[5];

                }
            }

            // Metoda na zjištění, zda se hodnota kloubu nenachází mimo dovolené rozpětí - zda nedojde k fyzickému poškození
            #region METODA CheckCoord

            public Boolean CheckCoord(Boolean normalize)
            {
                // As in XYZ, all six joints are checked, so normalize resets every joint that is
                // out of range, not only the first one.
                Boolean retVal = true;

                if (!J1.Check(normalize)) retVal = false;
                if (!J2.Check(normalize)) retVal = false;
                if (!J3.Check(normalize)) retVal = false;
                if (!J4.Check(normalize)) retVal = false;
                if (!J5.Check(normalize)) retVal = false;
                if (!J6.Check(normalize)) retVal = false;

                return retVal;
            }

            #endregion

            #region MOJE METODY


            //Inicializace bound hodnot - tady je dano, jak mohou byt 
            //jednotlive osy robota omezeny - není nutné mít přednastavené bound hodnoty, 
            //může se jednoduše spadnout do chybového stavu při pohybu, protože by došlo k poškození 
            //robota
            public void InitBounds()
            {
                // This method is public, so calling it later builds new Coords and resets every
                // joint to 0 with the default limits below, discarding the current angles and any
                // limits set by SetBounds.
                J1 = new Coord(-170.0, 170.0, 0.0);
                // J2 (-160..65) and J3 (-51..225) have asymmetric ranges, while J6 allows
                // -360..360, a span of two full turns.
                J2 = new Coord(-160.0, 65.0, 0.0);
                J3 = new Coord(-51.0, 225.0, 0.0);
                J4 = new Coord(-200.0, 200.0, 0.0);
                J5 = new Coord(-135.0, 135.0, 0.0);
                J6 = new Coord(-360.0, 360.0, 0.0);
            }

            //Nastaveni hodnot konkretni bound hodnoty - vstupem je "označení" kloubu, 
            //jeho minimální možná poloha z šířky, jeho maximální možná poloha z šířky a jeho "klidová" 
            //poloha
            private void SetBounds(CoordName numCoord, Double minVal, Double maxVal, Double normVal)
            {
                // As in XYZ.SetBounds, an unknown CoordName is ignored. The joint's current angle
                // is left as it is.
                switch (numCoord)
                {
                    case CoordName.J1:
                        this.J1.SetBound(minVal, maxVal, normVal);
                        break;
                    case CoordName.J2:
                        this.J2.SetBound(minVal, maxVal, normVal);
                        break;
                    case CoordName.J3:
                        this.J3.SetBound(minVal, maxVal, normVal);
                        break;
                    case CoordName.J4:
                        this.J4.SetBound(minVal, maxVal, normVal);
                        break;
                    case CoordName.J5:
                        this.J5.SetBound(minVal, maxVal, normVal);
                        break;
                    case CoordName.J6:
                        this.J6.SetBound(minVal, maxVal, normVal);
                        break;
                    default:
                        break;
                }
            }
            #endregion

            #region ENUM CoordName
            /// <summary>
            /// The values 0..5 map in order to J1..J6.
            /// </summary>
            public enum CoordName : int
            {
                J1 = 0,
                J2 = 1,
                J3 = 2,
                J4 = 3,
                J5 = 4,
                J6 = 5,
            }
            #endregion
        }
        #endregion
    }
}
