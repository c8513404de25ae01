/*
 * Holds a four-part version number and formats it as major.minor.release(build). The string
 * constructor walks the text once and adds each digit to the current part. Every non-digit
 * character moves on to the next part, so any non-digit works as a separator.
 */
namespace BrameRo.Servers
{
    public class CVersion
    {
        public int m_major;
        public int m_minor;
        public int m_release;
        public int m_build;

        public CVersion(int Major, int Minor, int Release, int Build)
        {
            m_major = Major;
            m_minor = Minor;
            m_release = Release;
            m_build = Build;
        }

        public CVersion(string Value)
        {
            byte step = 0;
            string major_str = "";
            string minor_str = "";
            string release_str = "";
            string build_str = "";
            for (int i = 0; i < Value.Length; i++)
            {
                if (!char.IsDigit(Value[i]))
                {
                    step++;
                    continue;
                }
                switch (step)
                {
                    case 0:
                        major_str += Value[i];
                        continue;
                    case 1:
                        minor_str += Value[i];
                        continue;
                    case 2:
                        release_str += Value[i];
                        continue;
                    case 3:
                        build_str += Value[i];
                        continue;
                }
                step++;
            }
            m_major = int.Parse(major_str);
            m_minor = int.Parse(minor_str);
            m_release = int.Parse(release_str);
            m_build = int.Parse(build_str);
        }

        public override string ToString()
        {
            // The output reads back through the string constructor: "1.2.3(4)" parses to the same
            // four numbers, because the closing bracket comes after the build digits.
            return m_major + "."
                + m_minor + "."
                + m_release + "("
                + m_build + ")";
        }
    }
}
