/*
 * Holds one vertex's data as public float fields: position, an RGBA colour, two texture coordinate
 * sets, a fog factor, and the _ooz, _oow, _u and _v values. Index-based getters and setters map a
 * small integer onto these fields, for code that loops over components. tostring formats most of
 * the fields for debugging.
 */
namespace GarvoVan.apex12
{
    
    
    public class TexturedColoredVertex
    {
        
        public float _posX;
        
        public float _posY;
        
        public float _posZ;

        public float _fogFactor;
        
        public float _colorR;
        
        public float _colorG;
        
        public float _colorB;
        
        public float _ooz;
        
        public float _colorA;
        
        public float _oow;
        
        public float _tex0U;
        
        public float _tex0V;
        
        public float _tex0W;
        
        public float _tex1U;
        
        public float _tex1V;
        
        public float _tex1W;
        
        /// <summary>
        /// _u and _v are separate from both texture coordinate sets; none of the index-based
        /// accessors reach them.
        /// </summary>
        public float _u;
        
        public float _v;
        
        /// <summary>
        /// Red, green and blue start at 255, while alpha is left at 0 like every other field.
        /// </summary>
        public TexturedColoredVertex()
        {
            this._colorR = 255.0F;
            this._colorG = 255.0F;
            this._colorB = 255.0F;
        }
        
        public TexturedColoredVertex(float x, float y, float z)
        {
            // Same white default as the parameterless constructor, plus the given position.
            this._colorR = 255.0F;
            this._colorG = 255.0F;
            this._colorB = 255.0F;
            this._posX = x;
            this._posY = y;
            this._posZ = z;
        }
        
        /// <summary>
        /// Index 0 gives x and 1 gives y; every other value, including negatives and 3, falls
        /// through to z, so a bad index never throws.
        /// </summary>
        public virtual float GetPos(int i)
        {
            if ((i == 0))
            {
                return this._posX;
            }
            else
            {
                if ((i == 1))
                {
                    return this._posY;
                }
                else
                {
                    return this._posZ;
                }
            }
        }
        
        /// <summary>
        /// Mirrors GetPos: 0 writes x, 1 writes y, and any other index writes z.
        /// </summary>
        public virtual void SetPos(int i, float f)
        {
            if ((i == 0))
            {
                this._posX = f;
            }
            else
            {
                if ((i == 1))
                {
                    this._posY = f;
                }
                else
                {
                    this._posZ = f;
                }
            }
        }
        
        /// <summary>
        /// 0, 1 and 2 give red, green and blue; any other index returns alpha.
        /// </summary>
        public virtual float GetColor(int i)
        {
            if ((i == 0))
            {
                return this._colorR;
            }
            else
            {
                if ((i == 1))
                {
                    return this._colorG;
                }
                else
                {
                    if ((i == 2))
                    {
                        return this._colorB;
                    }
                    else
                    {
                        return this._colorA;
                    }
                }
            }
        }
        
        /// <summary>
        /// Same mapping as GetColor, so an out-of-range index overwrites alpha.
        /// </summary>
        public virtual void SetColor(int i, float f)
        {
            if ((i == 0))
            {
                this._colorR = f;
            }
            else
            {
                if ((i == 1))
                {
                    this._colorG = f;
                }
                else
                {
                    if ((i == 2))
                    {
                        this._colorB = f;
                    }
                    else
                    {
                        this._colorA = f;
                    }
                }
            }
        }
        
        /// <summary>
        /// Index 0 selects the first texture coordinate set and any other value selects the second;
        /// GetTexV, GetTexW and the three setters follow the same rule.
        /// </summary>
        public virtual float GetTexU(int i)
        {
            if ((i == 0))
            {
                return this._tex0U;
            }
            else
            {
                return this._tex1U;
            }
        }
        
        public virtual float GetTexV(int i)
        {
            if ((i == 0))
            {
                return this._tex0V;
            }
            else
            {
                return this._tex1V;
            }
        }
        
        public virtual float GetTexW(int i)
        {
            if ((i == 0))
            {
                return this._tex0W;
            }
            else
            {
                return this._tex1W;
            }
        }
        
        public virtual void SetTexU(int i, float f)
        {
            if ((i == 0))
            {
                this._tex0U = f;
            }
            else
            {
                this._tex1U = f;
            }
        }
        
        public virtual void SetTexV(int i, float f)
        {
            if ((i == 0))
            {
                this._tex0V = f;
            }
            else
            {
                this._tex1V = f;
            }
        }
        
        public virtual void SetTexW(int i, float f)
        {
            if ((i == 0))
            {
                this._tex0W = f;
            }
            else
            {
                this._tex1W = f;
            }
        }
        
        /// <summary>
        /// The lowercase name means it does not override object.ToString, so string concatenation
        /// of a vertex does not use it. The fog factor, _u and _v are left out of the text.
        /// </summary>
        public virtual string tostring()
        {
            return ("pos(" + this._posX.ToString() + "," + this._posY.ToString()
                        + "," + this._posZ.ToString()
                        + ") color(" + this._colorR.ToString()
                        + "," + this._colorG.ToString()
                        + "," + this._colorB.ToString()
                        + "," + this._colorA.ToString()
                        + ") ooz(" + this._ooz.ToString() + ") oow("
                        + this._oow.ToString() + ") tex0("
                        + this._tex0U.ToString() + ","
                        + this._tex0V.ToString() + ","
                        + this._tex0W.ToString() + ") tex1("
                        + this._tex1U.ToString() + ","
                        + this._tex1V.ToString() + ","
                        + this._tex1W.ToString() + ")");
        }
    }
}
