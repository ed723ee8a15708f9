/*
 * Holds one particle of a particle system. Restart places it at the system's origin with a random
 * direction, speed, lifetime and colour. Render ages it, projects it onto a 400-pixel-wide int
 * frame buffer and adds its colour to a 2 by 2 block. Restart uses the static _viewMatrix and
 * _rotationMatrix of ParticleSystem as scratch space, and all particles share one static palette
 * built on the first Restart.
 */
using System;

namespace GarvoVan.apex
{
    public class Particle
    {

        public float _particleX;
        public float _particleY;
        public float _particleZ;
        public float _directionX;
        public float _directionY;
        public float _directionZ;
        public float _age;
        public int _color;

        public static int[] _colorPalette;

        /// <summary>
        /// Counts restarts; only the first restart uses damped angle terms.
        /// </summary>
        private int _restartCount = 0;

        public void Restart(ParticleSystem system)
        {
            if (_colorPalette == null)
            {
                _colorPalette = new int[40];

                for (var i = 0; i < _colorPalette.Length; i++)
                {
                    // Takes a random 24-bit value, then shifts and masks each channel to the range
                    // 0 to 63 and adds 10, giving channels from 10 to 73.
                    _colorPalette[i] = ((int) (Program.MathRandom() * 1.6777215E7) >> 3 & 0x3F3F3F) + 0xA0A0A;
                }

                for (var i = 0; i < _colorPalette.Length; i++)
                {
                    // Clearing each channel's low bit leaves room for the carry from the channel
                    // below when Render adds the colour.
                    _colorPalette[i] = _colorPalette[i] & 0xFEFEFE;
                }
            }

            ParticleSystem._viewMatrix.SetFromMatrix(system._worldMatrix);

            // Row 3 of the copied world matrix is read as the start position.
            _particleX = ParticleSystem._viewMatrix.Elements[3, 0];
            _particleY = ParticleSystem._viewMatrix.Elements[3, 1];
            _particleZ = ParticleSystem._viewMatrix.Elements[3, 2];

            float sinX, cosX, sinY, cosY, sinZ, cosZ;
            if (_restartCount == 0)
            {
                // On the first restart all six terms are scaled by 0.05.
                sinX = (float) Math.Sin(system._centerX + system._extentX * Program.MathRandom()) * 0.05f;
                cosX = (float) Math.Cos(system._centerX + system._extentX * Program.MathRandom()) * 0.05f;
                sinY = (float) Math.Sin(system._centerY + system._extentY * Program.MathRandom()) * 0.05f;
                cosY = (float) Math.Cos(system._centerY + system._extentY * Program.MathRandom()) * 0.05f;
                sinZ = (float) Math.Sin(system._centerZ + system._extentZ * Program.MathRandom()) * 0.05f;
                cosZ = (float) Math.Cos(system._centerZ + system._extentZ * Program.MathRandom()) * 0.05f;
            }
            else
            {
                sinX = (float) Math.Sin(system._centerX + system._extentX * Program.MathRandom());
                cosX = (float) Math.Cos(system._centerX + system._extentX * Program.MathRandom());
                sinY = (float) Math.Sin(system._centerY + system._extentY * Program.MathRandom());
                cosY = (float) Math.Cos(system._centerY + system._extentY * Program.MathRandom());
                sinZ = (float) Math.Sin(system._centerZ + system._extentZ * Program.MathRandom());
                cosZ = (float) Math.Cos(system._centerZ + system._extentZ * Program.MathRandom());
            }

            _restartCount++;

            ParticleSystem._rotationMatrix.Elements[1, 1] = cosX * cosZ;
            ParticleSystem._rotationMatrix.Elements[1, 2] = sinX;
            ParticleSystem._rotationMatrix.Elements[2, 1] = -sinX;
            ParticleSystem._rotationMatrix.Elements[2, 2] = cosX * cosY;
            ParticleSystem._rotationMatrix.Elements[0, 0] = cosY * cosZ;
            ParticleSystem._rotationMatrix.Elements[0, 2] = -sinY;
            ParticleSystem._rotationMatrix.Elements[2, 0] = sinY;
            ParticleSystem._rotationMatrix.Elements[0, 1] = sinZ;
            ParticleSystem._rotationMatrix.Elements[1, 0] = -sinZ;

            // The direction is row 2 of the world matrix rotated by the random angles, with Z
            // negated, multiplied by a random speed.
            ParticleSystem._viewMatrix.Multiply(ParticleSystem._rotationMatrix);
            var speed = system._speedMin + system._speedRange * Program.MathRandom();
            _directionX = ParticleSystem._viewMatrix.Elements[2, 0] * speed;
            _directionY = ParticleSystem._viewMatrix.Elements[2, 1] * speed;
            _directionZ = -ParticleSystem._viewMatrix.Elements[2, 2] * speed;
            // The age is truncated to a whole number.
            _age = (int)(system._ageStart + system._ageRange * Program.MathRandom());
            // MathRandom stays below 1, so the index never reaches 40.
            _color = _colorPalette[(int)(Program.MathRandom() * _colorPalette.Length)];
        }

        public int Render(int[] output)
        {
            // For each rendered frame the age drops by the frame delta scaled by 30.
            _age -= Program.Delta();
            // Perspective projection about the point (200, 112). At Z = 127 the scale is 1, so X =
            // 10 lands on column 210.
            var scale = 1.0f / _particleZ * 127.0f;
            var screenX = (int) (_particleX * scale + 200.0f);

            // These bounds keep the 2 by 2 block inside the buffer; an off-screen particle returns
            // 0 instead of its age.
            if (screenX < 1 || screenX >= 399)
            {
                return 0;
            }

            var screenY = (int) (_particleY * scale + 112.0f);

            if (screenY < 1 || screenY >= 224)
            {
                return 0;
            }
            var index = screenY * 400 + screenX;
            // Adds three 8-bit channels at once with saturation. Both operands have each channel's
            // low bit clear, so a channel's overflow lands in bit 8, 16 or 24, and carry - (carry
            // >> 8) turns it into 0xFF for that channel. For example, blue 0xF0 plus 0x20 gives
            // 0x110, which ORs to 0xFF.
            var sum = (output[index] & 0xFEFEFE) + _color;
            var carry = sum & 0x1010100;
            output[index] = carry - (carry >> 8) | sum;
            index++;
            sum = (output[index] & 0xFEFEFE) + _color;
            carry = sum & 0x1010100;
            output[index] = carry - (carry >> 8) | sum;
            // After stepping right one pixel, adding 399 moves to the pixel below the first one.
            index += 399;
            sum = (output[index] & 0xFEFEFE) + _color;
            carry = sum & 0x1010100;
            output[index] = carry - (carry >> 8) | sum;
            index++;
            sum = (output[index] & 0xFEFEFE) + _color;
            carry = sum & 0x1010100;
            output[index] = carry - (carry >> 8) | sum;

            // Returns the remaining age, truncated to an int.
            return (int)_age;
        }

    }
}
