// MainHero.PlayShader 的动画序号 (Animator的comb值, 0为空闲)
public enum eShaderAnim
{
    eXmage = 1,
}
