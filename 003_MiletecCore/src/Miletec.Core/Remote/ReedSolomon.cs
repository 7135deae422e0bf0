namespace Miletec.Core.Remote;

/// <summary>
/// Reed-Solomon check codewords over GF(256) with the QR field polynomial.
/// </summary>
internal static class ReedSolomon
{
    private const int Polynomial = 0x11D;

    private static readonly byte[] Exp;
    private static readonly byte[] Log;

    static ReedSolomon()
    {
        Exp = new byte[512];
        Log = new byte[256];

        var value = 1;
        for (var power = 0; power < 255; power++)
        {
            Exp[power] = (byte)value;
            Log[value] = (byte)power;
            value <<= 1;
            if (value >= 256)
            {
                value ^= Polynomial;
            }
        }

        for (var power = 255; power < 512; power++)
        {
            Exp[power] = Exp[power - 255];
        }
    }

    /// <summary>The <paramref name="degree"/> check codewords that protect <paramref name="data"/>.</summary>
    public static byte[] Remainder(byte[] data, int degree)
    {
        var generator = Generator(degree);
        var remainder = new byte[degree];

        foreach (var value in data)
        {
            var factor = (byte)(value ^ remainder[0]);
            Array.Copy(remainder, 1, remainder, 0, degree - 1);
            remainder[degree - 1] = 0;

            if (factor != 0)
            {
                for (var index = 0; index < degree; index++)
                {
                    remainder[index] ^= Multiply(generator[index], factor);
                }
            }
        }

        return remainder;
    }

    private static byte[] Generator(int degree)
    {
        var result = new byte[degree];
        result[degree - 1] = 1;

        byte root = 1;
        for (var step = 0; step < degree; step++)
        {
            for (var index = 0; index < degree; index++)
            {
                result[index] = Multiply(result[index], root);
                if (index + 1 < degree)
                {
                    result[index] ^= result[index + 1];
                }
            }

            root = Multiply(root, 2);
        }

        return result;
    }

    private static byte Multiply(byte left, byte right)
    {
        if (left == 0 || right == 0)
        {
            return 0;
        }

        return Exp[Log[left] + Log[right]];
    }
}
